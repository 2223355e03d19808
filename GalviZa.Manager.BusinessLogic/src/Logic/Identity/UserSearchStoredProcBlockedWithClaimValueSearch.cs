/*
 * Passes the search text, page number and page size unchanged to UserSearchStoredProcedure, with
 * the fixed name "FindBlockedUsersWithCountWithClaimValueSearch".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcBlockedWithClaimValueSearch : UserSearchStoredProcedure
    {
        public UserSearchStoredProcBlockedWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindBlockedUsersWithCountWithClaimValueSearch";

    }
}
