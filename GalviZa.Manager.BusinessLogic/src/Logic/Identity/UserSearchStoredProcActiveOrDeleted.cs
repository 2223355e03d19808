/*
 * Passes the search text, page number and page size unchanged to UserSearchStoredProcedure, with
 * the fixed name "FindActiveOrDeletedUsersWithCount".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcActiveOrDeleted : UserSearchStoredProcedure
    {
        public UserSearchStoredProcActiveOrDeleted(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindActiveOrDeletedUsersWithCount";

    }
}
