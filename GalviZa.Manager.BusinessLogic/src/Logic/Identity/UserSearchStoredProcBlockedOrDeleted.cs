/*
 * Forwards the search text, page number and page size to UserSearchStoredProcedure as given, with
 * the name fixed to "FindBlockedOrDeletedWithCount".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcBlockedOrDeleted : UserSearchStoredProcedure
    {
        public UserSearchStoredProcBlockedOrDeleted(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        const string StoredProcedureStateScript = "FindBlockedOrDeletedWithCount";

    }
}
