/*
 * Forwards the search text, page number and page size to UserSearchStoredProcedure unchanged,
 * together with the fixed name "FindActiveOrBlockedWithCountWithClaimValueSearch".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcActiveOrBlockedWithClaimValueSearch : UserSearchStoredProcedure
    {
        public UserSearchStoredProcActiveOrBlockedWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindActiveOrBlockedWithCountWithClaimValueSearch";

    }
}
