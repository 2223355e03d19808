/*
 * Hands the search text, page number and page size straight to UserSearchStoredProcedure, together
 * with the fixed name "FindBlockedOrDeletedWithCountWithClaimValueSearch".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcBlockedOrDeletedWithClaimValueSearch : UserSearchStoredProcedure
    {
        public UserSearchStoredProcBlockedOrDeletedWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindBlockedOrDeletedWithCountWithClaimValueSearch";

    }
}
