using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.CustomIdentity.Models;
using SharedModels = GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// The console's roles: create, find, change, delete, members and claims.
    /// </summary>
    public interface IRoleService
    {
        Task<Role> Create(Role role);
        Task Delete(Role role);
        /// <summary>
        /// All three filters are optional and default to null.
        /// </summary>
        Task<IList<Role>> Get(string name = null, IList<RoleOrderBy> ordering = null, IList<RoleFields> fields = null);
        /// <summary>
        /// Only this lookup returns the role together with its claims.
        /// </summary>
        Task<RoleWithClaims> GetById(string id);
        Task<Role> Update(Role role);
        /// <summary>
        /// Takes additions and removals in one list, in place of separate AddUsers and RemoveUsers
        /// calls.
        /// </summary>
        Task AddAndRemoveUsers(Role role, IList<AddOrRemoveUser> users);
        Task AddUsers(Role role, IList<User> users);
        Task RemoveUsers(Role role, IList<User> users);
        Task<SharedModels.PagedResult<User>> GetUsersByRole(string id, SharedModels.Pagination pagination, string query);
        Task<Role> AddClaim(Role role, Claim claim);
        Task<Role> DeleteClaim(Role role, Claim claim);
        /// <summary>
        /// The old claim identifies which claim the new one replaces.
        /// </summary>
        Task<Role> EditClaim(Role role, Claim oldClaim, Claim newClaim);
    }
}
