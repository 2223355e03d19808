using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Identity;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Identity
{
    /// <summary>
    /// The role manager of one identity unit of work: the Identity role manager's members that the
    /// stores call, with the lightweight lookups and claims in bulk.
    /// </summary>
    public interface IRoleManager
    {
        IQueryable<GalviZaRole> Roles { get; }

        Task<IdentityResult> CreateAsync(GalviZaRole role);

        Task<IdentityResult> UpdateAsync(GalviZaRole role);

        Task<IdentityResult> DeleteAsync(GalviZaRole role);

        Task<GalviZaRole> FindByIdAsync(string roleId);

        Task<GalviZaRole> FindByNameAsync(string roleName);

        Task<IList<Claim>> GetClaimsAsync(GalviZaRole role);

        Task<GalviZaRole> FindByIdLightWeightAsync(string roleId);

        Task<GalviZaRole> FindByNameLightWeightAsync(string roleName);

        Task<IdentityResult> AddClaimsAsync(GalviZaRole role, IEnumerable<Claim> claims);

        Task<IdentityResult> RemoveClaimsAsync(GalviZaRole role, IEnumerable<Claim> claims);

        Task<GalviZaRole> FindByIdWithUsersAsync(string roleId);
    }
}
