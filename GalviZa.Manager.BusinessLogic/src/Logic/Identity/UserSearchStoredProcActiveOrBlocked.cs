/*
 * Hands the search text, page number and page size straight to UserSearchStoredProcedure, with the
 * name fixed to "FindActiveOrBlockedWithCount".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcActiveOrBlocked : UserSearchStoredProcedure
    {
        public UserSearchStoredProcActiveOrBlocked(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindActiveOrBlockedWithCount";

    }
}
