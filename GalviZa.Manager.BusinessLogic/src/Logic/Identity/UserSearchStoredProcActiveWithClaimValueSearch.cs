/*
 * Hands the search text, page number and page size unchanged to UserSearchStoredProcedure, with
 * the fixed name "FindActiveUsersWithCountWithClaimValueSearch".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcActiveWithClaimValueSearch : UserSearchStoredProcedure
    {
        public UserSearchStoredProcActiveWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindActiveUsersWithCountWithClaimValueSearch";

    }
}
