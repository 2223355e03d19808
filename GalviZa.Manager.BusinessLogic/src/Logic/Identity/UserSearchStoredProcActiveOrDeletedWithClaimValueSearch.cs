/*
 * Forwards the search text, page number and page size to UserSearchStoredProcedure as given,
 * adding the fixed name "FindActiveOrDeletedUsersWithCountWithClaimValueSearch".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcActiveOrDeletedWithClaimValueSearch : UserSearchStoredProcedure
    {
        public UserSearchStoredProcActiveOrDeletedWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindActiveOrDeletedUsersWithCountWithClaimValueSearch";

    }
}
