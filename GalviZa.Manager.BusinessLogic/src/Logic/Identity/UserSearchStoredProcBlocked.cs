/*
 * Passes the search text, page number and page size unchanged to UserSearchStoredProcedure, with
 * the fixed name "FindBlockedUsersWithCount".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcBlocked : UserSearchStoredProcedure
    {
        public UserSearchStoredProcBlocked(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindBlockedUsersWithCount";

    }
}
