/*
 * Defines the plain user searches, each a stored procedure whose rows are mapped to GalviZaUser by
 * the same mapping strategy. The abstract base adds the search term, page number and page size
 * parameters. Each subclass only chooses the procedure name, except UserSearchStoredProc, which
 * also sends a state filter and an include-claims flag. Instances go to FindMatchingUsers, which
 * runs them through the shared stored procedure path.
 */
using System.Data;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public abstract class UserSearchStoredProcedure : StoredProcedureBase<GalviZaUser>
    {
        /// <summary>
        /// The base constructor runs before any derived constructor body, so the three shared
        /// parameters are already present when a subclass adds its own.
        /// </summary>
        protected UserSearchStoredProcedure(string query, int pageNumber, int pageSize, string storedProcedureName) :
            base(storedProcedureName, new StoredProcedureUserMappingStrategy())
        {
            @params.Add(SearchTermParameterName, (DbType.String, query));
            @params.Add(PageNumberParameterName, (DbType.Int32, pageNumber));
            @params.Add(PageSizeParameterName, (DbType.Int32, pageSize));
        }
    }

    public class UserSearchStoredProc : UserSearchStoredProcedure
    {
        const string StoredProcedureStateScript = "FindUsersWithCount";

        /// <summary>
        /// The state filter and include-claims flag are always sent, with their defaults when the
        /// caller omits them.
        /// </summary>
        public UserSearchStoredProc(string query, int pageNumber, int pageSize, string stateFilter = "", bool includeClaims = false) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
            @params.Add(StateFilterParameterName, (DbType.String, stateFilter));
            @params.Add(IncludeClaimsParameterName, (DbType.Int32, includeClaims));
        }
    }

    public class UserSearchStoredProcAll : UserSearchStoredProcedure
    {
        const string StoredProcedureStateScript = "FindAllUsersWithCount";
        public UserSearchStoredProcAll(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }
    }

    /// <summary>
    /// Same parameters as UserSearchStoredProcAll; only the procedure called differs.
    /// </summary>
    public class UserSearchStoredProcAllWithClaimValueSearch : UserSearchStoredProcedure
    {
        const string StoredProcedureStateScript = "FindAllUsersWithCountWithClaimValueSearch";

        public UserSearchStoredProcAllWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(
            query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }
    }

    public class UserSearchStoredProcDeleted : UserSearchStoredProcedure
    {
        const string StoredProcedureStateScript = "FindDeletedUsersWithCount";
        public UserSearchStoredProcDeleted(string query, int pageNumber, int pageSize) : base(query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }
    }

    /// <summary>
    /// Same parameters as UserSearchStoredProcDeleted; only the procedure called differs.
    /// </summary>
    public class UserSearchStoredProcDeletedWithClaimValueSearch : UserSearchStoredProcedure
    {
        const string StoredProcedureStateScript = "FindDeletedUsersWithCountWithClaimValueSearch";

        public UserSearchStoredProcDeletedWithClaimValueSearch(string query, int pageNumber, int pageSize) : base(
            query, pageNumber, pageSize, StoredProcedureStateScript)
        {
        }
    }
}
