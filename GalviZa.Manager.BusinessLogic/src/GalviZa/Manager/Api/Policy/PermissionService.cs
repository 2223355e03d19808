using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Dtos;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.Api.Policy;

/// <summary>
/// Maps a user's claims to the console's permissions: the administrator role (the role the
/// bootstrap creates) grants every permission, and each configured custom access policy grants
/// its permission to the claim whose type and value it names.
/// </summary>
public class PermissionService : IPermissionService, IMapClaimsToPermissions
{
    private const string AdministratorRole = "AdminUI Administrator";

    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly IProvideClaimsToPermissionsPolicy policyProvider;
    private readonly IAdminUIConfiguration configuration;

    public PermissionService(IHttpContextAccessor httpContextAccessor, IProvideClaimsToPermissionsPolicy policyProvider,
        IAdminUIConfiguration configuration)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.policyProvider = policyProvider ?? throw new ArgumentNullException(nameof(policyProvider));
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public async Task<UserPermissions> GetUserPermissions()
    {
        var claims = httpContextAccessor.HttpContext?.User.Claims ?? Enumerable.Empty<Claim>();
        return new UserPermissions(MapClaimsToPermissions(claims).ToList(), (await GetPolicyClaimsAsClaims()).ToList());
    }

    /// <summary>
    /// The permissions are alternatives: any one of them is enough.
    /// </summary>
    public bool HasPermission(IEnumerable<Claim> claims, Permission[] permissions)
    {
        return MapClaimsToPermissions(claims).Intersect(permissions ?? Array.Empty<Permission>()).Any();
    }

    public IEnumerable<Permission> MapClaimsToPermissions(IEnumerable<Claim> claims)
    {
        var userClaims = (claims ?? Enumerable.Empty<Claim>()).ToList();
        var permissions = new List<Permission>();

        if (userClaims.Any(x => (x.Type == "role" || x.Type == ClaimTypes.Role) && x.Value == AdministratorRole))
        {
            permissions.Add(Permission.All);
        }

        permissions.AddRange((configuration.CustomAccessPolicies ?? Array.Empty<AccessPolicyOption>())
            .Where(policy => userClaims.Any(x => x.Type == policy.Type && x.Value == policy.Value))
            .Select(policy => policy.Permission));

        return permissions.Where(x => x != Permission.None).Distinct().ToList();
    }

    /// <summary>
    /// The claims that the stored access policy reserves.
    /// </summary>
    public async Task<IEnumerable<ClaimDto>> GetPolicyClaimsAsClaims()
    {
        var policy = await policyProvider.GetAccessPolicyDefinition();
        return (policy?.PolicyClaims ?? new List<PolicyClaim>()).Select(x => new ClaimDto(x.Type, x.Value)).ToList();
    }
}
