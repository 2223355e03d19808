using System.Security.Claims;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Security.Tests.BusinessLogic;

/// <summary>
/// The claims-based permissions (the permission service as the program registers it for the
/// permissions controller and the claims authorization handler).
/// </summary>
public class PermissionsTests
{
    [Fact]
    public async Task The_administrator_role_grants_every_permission_and_other_users_get_none()
    {
        // A non-null authentication type makes the identity authenticated.
        var admin = new ClaimsPrincipal(new ClaimsIdentity([new Claim("sub", "1"), new Claim("role", "AdminUI Administrator")], "test"));
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = admin } };
        var service = new PermissionService(accessor, Defaults.Of<IProvideClaimsToPermissionsPolicy>(), ClientServiceTests.Configuration());

        // The administrator gets the single All permission, not a list of every permission.
        Assert.Equal([Permission.All], (await service.GetUserPermissions()).Permissions);
        Assert.True(service.HasPermission(admin.Claims, [Permission.UserManager, Permission.All]));

        Claim[] reader = [new Claim("sub", "2"), new Claim("role", "AdminUI Reader")];
        // A role with no mapping gives no permissions at all, not even read-only ones.
        Assert.Empty(service.MapClaimsToPermissions(reader));
        Assert.False(service.HasPermission(reader, [Permission.All, Permission.AllReadOnly]));
    }
}
