/*
 * Describes the FindActiveByRoleWithCount stored procedure search, which filters by role id,
 * search term and paging and maps each row to a GalviZaUser.
 */
using System.Data;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchRoleStoredProcedure : StoredProcedureBase<GalviZaUser>
    {
        const string StoredProcedureStateScript = "FindActiveByRoleWithCount";

        public const string RoleSearchTermParameterName = "@RoleId";

        public UserSearchRoleStoredProcedure(string roleId, string query, int pageNumber, int pageSize) : base(
            StoredProcedureStateScript, new StoredProcedureUserRoleMappingStrategy())
        {
            // The role id goes in under @RoleId; the inherited constants give the other three
            // distinct keys, so the dictionary Add calls cannot collide.
            @params.Add(RoleSearchTermParameterName, (DbType.String, roleId));
            @params.Add(SearchTermParameterName, (DbType.String, query));
            @params.Add(PageNumberParameterName, (DbType.Int32, pageNumber));
            @params.Add(PageSizeParameterName, (DbType.Int32, pageSize));
        }
    }
}
