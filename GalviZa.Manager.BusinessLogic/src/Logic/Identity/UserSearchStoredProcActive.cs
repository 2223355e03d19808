/*
 * Passes the search text, page number and page size unchanged to UserSearchStoredProcedure, with
 * the fixed name "FindActiveUsersWithCount".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchStoredProcActive : UserSearchStoredProcedure
    {
        public UserSearchStoredProcActive(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }

        /// <summary>
        /// Being a const, it can be used in the base-constructor call even though it is declared
        /// after the constructor.
        /// </summary>
        const string StoredProcedureStateScript = "FindActiveUsersWithCount";

    }
}
