using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Models;
using SharedModels = GalviZa.Manager.BusinessLogic.Shared.Models;
using Pagination = GalviZa.Manager.BusinessLogic.Shared.Models.Pagination;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// The console's users: create, find, change, delete, roles, claims, logins and import.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// The webhook flag defaults to true, so a call that omits it asks for the registration
        /// webhook.
        /// </summary>
        Task<User> Create(User user, string password, bool callRegistrationWebhook = true);
        Task Delete(User user);
        Task HardDelete(User user);
        Task<User> GetBySubject(string subject);
        Task<User> GetByUserName(string username);
        Task<User> GetDefaultAdministrator();
        Task<SharedModels.PagedResult<User>> Get(Pagination pagination, string query, UserState state, AdvancedFilters advFilters);
        /// <summary>
        /// Same arguments as Get; this variant also loads claims and roles.
        /// </summary>
        Task<SharedModels.PagedResult<User>> GetWithClaimsAndRoles(Pagination pagination, string query, UserState state, AdvancedFilters advFilters);
        Task<User> AddRoles(User user, IList<string> roles);
        Task<User> DeleteRoles(User user, IList<string> roles);
        Task<User> AddClaim(User user, Claim claim);
        Task<User> DeleteClaim(User user, Claim claim);
        Task<User> EditClaim(User user, Claim oldClaim, Claim newClaim);
        Task<User> Update(User user);
        Task ResetPassword(User user);
        Task ResetMFA(User user);
        Task<IList<UserLoginInfo>> GetUserLogins(string subject);
        Task<User> DeleteUserLogin(string subject, string loginProvider, string providerKey);
        /// <summary>
        /// Returns lightweight role-membership rows rather than full users.
        /// </summary>
        Task<SharedModels.PagedResult<LightweightUserIsInRole>> FindFastIsInRole(Pagination pagination, UserState userState, string roleId, string searchTerm);
        Task<ImportUsersFromFileResult> ImportFromFile(IFormFile file);
    }
}
