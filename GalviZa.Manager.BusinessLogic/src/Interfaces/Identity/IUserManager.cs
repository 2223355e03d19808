using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Models;
using Pagination = GalviZa.Manager.BusinessLogic.Shared.Models.Pagination;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    /// <summary>
    /// The user manager of one identity unit of work: the Identity user manager's members that the
    /// stores call, with hard delete, bulk lookup by id and the stored-procedure searches.
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// Users is a query, so filters added to it run only when it is enumerated.
        /// </summary>
        IQueryable<GalviZaUser> Users { get; }

        Task<IdentityResult> CreateAsync(GalviZaUser user);

        Task<IdentityResult> CreateAsync(GalviZaUser user, string password);

        Task<IdentityResult> UpdateAsync(GalviZaUser user);

        Task<IdentityResult> DeleteAsync(GalviZaUser user);

        /// <summary>
        /// Separate from DeleteAsync; IUserService exposes the same split as Delete and HardDelete.
        /// </summary>
        Task<IdentityResult> HardDeleteAsync(GalviZaUser user);

        Task<GalviZaUser> FindByIdAsync(string userId);

        Task<GalviZaUser> FindByNameAsync(string userName);

        Task<GalviZaUser> FindByEmailAsync(string email);

        Task<IdentityResult> AddClaimsAsync(GalviZaUser user, IEnumerable<Claim> claims);

        Task<string> GetAuthenticatorKeyAsync(GalviZaUser user);

        Task<IList<UserLoginInfo>> GetLoginsAsync(GalviZaUser user);

        Task<IdentityResult> RemoveLoginAsync(GalviZaUser user, string loginProvider, string providerKey);

        string NormalizeKey(string key);

        Task<IEnumerable<GalviZaUser>> GetUsersById(IEnumerable<string> userIds);

        /// <summary>
        /// Each search returns its users paired with an int, in that order; the procedure object
        /// carries the search input.
        /// </summary>
        Task<(IEnumerable<GalviZaUser>, int)> FindMatchingUsers(UserSearchStoredProcedure storedProcedure);

        Task<(IEnumerable<GalviZaUser>, int)> FindMatchingUsersInRole(UserSearchRoleStoredProcedure storedProcedure);

        Task<(IEnumerable<LightweightUserIsInRole>, int)> GetUsersIsInRoleByStoredProc(string roleId, string searchTerm, UserState state, Pagination pagination);

        void DetachUserRole(GalviZaUserRole userRole);

        void AttachUserRole(GalviZaUserRole userRole);
    }
}
