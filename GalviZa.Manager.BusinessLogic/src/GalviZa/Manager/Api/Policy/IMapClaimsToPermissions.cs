using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Api.Policy;
/// <summary>
/// Translates a user's claims into application permissions for authorization checks.
/// </summary>
public interface IMapClaimsToPermissions
{
    IEnumerable<Permission> MapClaimsToPermissions(IEnumerable<Claim> userClaims);
    Task<IEnumerable<ClaimDto>> GetPolicyClaimsAsClaims();

    /// <summary>
    /// Checks the supplied claims to ensure they has all the specified permissions
    /// </summary>
    bool HasPermission(IEnumerable<Claim> userClaims, Permission[] permissions);
}
