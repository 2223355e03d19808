/*
 * Maps claims to permissions, checks claims against a required set of permissions, and supplies
 * the access policy claims as claim DTOs; the interface is declared partial.
 */
namespace GalviZa.Manager.Api.Policy
{
    using System.Collections.Generic;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using GalviZa.Manager.BusinessLogic.Entities.Configuration;
    using BusinessLogic.Entities.Services;

    public partial interface IPermissionService
    {
        bool HasPermission(IEnumerable<Claim> claims, Permission[] permissions);

        IEnumerable<Permission> MapClaimsToPermissions(IEnumerable<Claim> claims);

        Task<IEnumerable<ClaimDto>> GetPolicyClaimsAsClaims();
    }
}
