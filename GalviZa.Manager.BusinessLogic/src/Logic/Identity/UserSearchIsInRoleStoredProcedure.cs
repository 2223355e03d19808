/*
 * Describes the FindActiveWithIsInRoleAndCount stored procedure search, whose rows are mapped to
 * LightweightUserIsInRole and which takes a role id, a search term, and a page number and size.
 */
using System.Data;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity
{
    public class UserSearchIsInRoleStoredProcedure : StoredProcedureBase<LightweightUserIsInRole>
    {
        const string RoleIdParameterName = "@RoleId";
        const string UserSearchIsInRoleStoredProcName = "FindActiveWithIsInRoleAndCount";

        /// <summary>
        /// The role id key differs from the inherited search and paging keys, so no Add call here
        /// hits a duplicate key exception.
        /// </summary>
        public UserSearchIsInRoleStoredProcedure(string roleId, string searchTerm, int pageNumber, int pageSize) : base(
            UserSearchIsInRoleStoredProcName, new StoredProcedureUserIsInRoleMappingStrategy())
        {
            @params.Add(RoleIdParameterName, (DbType.String, roleId));
            @params.Add(SearchTermParameterName, (DbType.String, searchTerm));
            @params.Add(PageNumberParameterName, (DbType.Int32, pageNumber));
            @params.Add(PageSizeParameterName, (DbType.Int32, pageSize));
        }
    }
}
