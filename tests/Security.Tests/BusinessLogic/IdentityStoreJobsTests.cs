using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Dtos.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Controllers.Internal;
using GalviZa.Manager.UI.Extensions;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Security.Tests.Program;
using Xunit;

namespace Security.Tests.BusinessLogic;

/// <summary>
/// Roles, claim types and users' claims through the program's internal controllers and MCP tools, on
/// one started program (its bootstrap has run: the console's, MCP and webhook configuration, the standard claim
/// types, the administrator role and the bootstrap user).
/// </summary>
public class IdentityStoreJobsTests(IdentityStoreJobsTests.Host host) : IClassFixture<IdentityStoreJobsTests.Host>
{
    public sealed class Host : IAsyncLifetime
    {
        public ProgramHost Program { get; private set; } = null!;
        public async Task InitializeAsync() => Program = await ProgramHost.StartAsync();
        public async Task DisposeAsync() => await Program.DisposeAsync();
    }

    private static T Value<T>(IActionResult result) => Assert.IsType<T>(Assert.IsAssignableFrom<ObjectResult>(result).Value);

    private static async Task<string> CreateUser(IServiceProvider services, string username)
    {
        var created = await services.GetRequiredService<IUsersInternalController>().Create(new CreateUserDto { Username = username, Email = username + "@example.com", Password = "Passw0rd!" });
        return Value<UserDto>(created).Subject;
    }

    [Fact]
    public async Task The_bootstrap_seeds_the_mcp_resource_the_webhook_client_and_the_administrator_once()
    {
        await using (var restart = host.Program.Scope())
        {
            await restart.ServiceProvider.GetRequiredService<IAdminUIConfiguration>().RunBootstrapperIfConfigured(restart.ServiceProvider);
        }
        await using var scope = host.Program.Scope();
        var configuration = scope.ServiceProvider.GetRequiredService<DuendeAllConfigurationDbContext>();

        var mcp = await configuration.ApiResources.Include(x => x.Scopes).SingleAsync(x => x.Name == "http://localhost/mcp");
        Assert.Equal(8, mcp.Scopes.Count(x => x.Scope.StartsWith("admin_mcp_")));
        Assert.Equal(1, await configuration.ApiScopes.CountAsync(x => x.Name == "admin_mcp_access"));
        var clients = await configuration.Clients.Include(x => x.AllowedScopes).Where(x => x.ClientId.StartsWith("admin_ui")).ToListAsync();
        Assert.Equal(["admin_ui", "admin_ui_webhooks"], clients.Select(x => x.ClientId).Order());
        Assert.Equal("admin_ui_webhooks", Assert.Single(clients.Single(x => x.ClientId == "admin_ui_webhooks").AllowedScopes).Scope);
        var administrator = Assert.Single(Value<List<RoleDto>>(await scope.ServiceProvider.GetRequiredService<IRolesMcpToolInternal>().GetRoles("AdminUI Administrator")));
        var members = await scope.ServiceProvider.GetRequiredService<IRolesInternalController>().GetUsersByRole(administrator.Id);
        Assert.Equal("info@admin-bootstrap.example", Assert.Single(Value<GalviZa.Manager.BusinessLogic.Shared.Models.PagedResult<UserLightWeightDto>>(members).Results).Username);
    }

    [Fact]
    public async Task Roles_are_created_given_users_and_listed_by_name_as_the_mcp_tool_asks()
    {
        await using var scope = host.Program.Scope();
        var roles = scope.ServiceProvider.GetRequiredService<IRolesInternalController>();
        await roles.Create(new CreateRoleDto { Name = "Zeta Team", Description = "z" });
        var created = Assert.IsType<CreatedAtActionResult>(await roles.Create(new CreateRoleDto { Name = "Alpha Team", Description = "a" }));
        var subject = await CreateUser(scope.ServiceProvider, "carol");
        Assert.IsType<OkResult>(await roles.AddUsers((string)created.RouteValues!["id"]!, [new UserDto { Subject = subject }]));

        var tool = scope.ServiceProvider.GetRequiredService<IRolesMcpToolInternal>();
        var ascending = Value<List<RoleDto>>(await tool.GetRoles(includeUsers: true)).Select(x => x.Name).ToList();
        Assert.Equal(["AdminUI Administrator", "Alpha Team", "Zeta Team"], ascending);
        var descending = Value<List<RoleDto>>(await tool.GetRoles(sortDescending: true)).Select(x => x.Name);
        Assert.Equal(ascending.AsEnumerable().Reverse(), descending);
        var members = await roles.GetUsersByRole((string)created.RouteValues["id"]!);
        Assert.Equal("carol", Assert.Single(Value<GalviZa.Manager.BusinessLogic.Shared.Models.PagedResult<UserLightWeightDto>>(members).Results).Username);
    }

    [Fact]
    public async Task A_role_is_updated_under_its_route_id_and_given_to_a_user_the_mcp_tool_creates()
    {
        await using var scope = host.Program.Scope();
        var roles = scope.ServiceProvider.GetRequiredService<IRolesInternalController>();
        var id = (string)Assert.IsType<CreatedAtActionResult>(await roles.Create(new CreateRoleDto { Name = "Support", Description = "s" })).RouteValues!["id"]!;
        try
        {
            // The role's fields in the body, its id in the route.
            Assert.IsType<NoContentResult>(await roles.Update(id, new RoleDto { Name = "Support", Description = "first line" }));
            Assert.Equal("first line", Value<RoleWithClaimsDto>(await roles.GetById(id)).Description);
            var created = await scope.ServiceProvider.GetRequiredService<IUsersMcpToolInternal>().CreateUser("frank", "Passw0rd!", "frank@example.com", roles: ["Support"]);
            var frank = await scope.ServiceProvider.GetRequiredService<IUsersInternalController>().GetByIdentifier(Value<UserDto>(created).Subject);
            Assert.Equal(["Support"], Value<UserDto>(frank).Roles.Select(x => x.Name));
        }
        finally
        {
            // The other tests list every role.
            await roles.Delete(id);
        }
    }

    [Fact]
    public async Task A_merge_that_replaces_the_roles_keeps_those_both_users_had()
    {
        await using var scope = host.Program.Scope();
        var roles = scope.ServiceProvider.GetRequiredService<IRolesInternalController>();
        var users = scope.ServiceProvider.GetRequiredService<IUsersInternalController>();
        var ids = new List<string>();
        try
        {
            foreach (var name in new[] { "Red", "Blue" })
            {
                ids.Add((string)Assert.IsType<CreatedAtActionResult>(await roles.Create(new CreateRoleDto { Name = name, Description = name })).RouteValues!["id"]!);
            }
            var (source, destination) = (await CreateUser(scope.ServiceProvider, "jane"), await CreateUser(scope.ServiceProvider, "ken"));
            await users.AddRoles(source, ["Red", "Blue"]);
            await users.AddRoles(destination, ["Red"]);

            var replaceRoles = new MergeUserDto { DestinationUserId = destination, ClaimMergeActions = [new ClaimMergeAction { ClaimType = "role", Action = MergeAction.Replace }] };
            Assert.IsType<OkResult>(await users.Merge(source, replaceRoles));

            Assert.Equal(["Blue", "Red"], Value<UserDto>(await users.GetByIdentifier(destination)).Roles.Select(x => x.Name).Order());
        }
        finally
        {
            // The other tests list every role.
            foreach (var id in ids) await roles.Delete(id);
        }
    }

    [Fact]
    public async Task Claim_types_keep_the_value_type_they_are_created_with()
    {
        await using var scope = host.Program.Scope();
        var claimTypes = scope.ServiceProvider.GetRequiredService<IClaimTypesInternalController>();
        await claimTypes.Create(new CreateClaimTypeDto { Name = "shoe_size", DisplayName = "Shoe size", ValueType = "Int", UserEditable = true });

        var all = Value<List<ClaimTypeDto>>(await claimTypes.Get()).ToDictionary(x => x.Name, x => x.ValueType);
        Assert.Equal(("Int", "Boolean", "DateTime", "String"), (all["shoe_size"], all["email_verified"], all["birthdate"], all["email"]));
    }

    [Fact]
    public async Task Reserved_claim_types_keep_their_fields_and_no_type_is_renamed_in_an_update_or_a_bulk_update()
    {
        await using var scope = host.Program.Scope();
        var store = scope.ServiceProvider.GetRequiredService<ISSOStoreFactory>().CreateClaimTypeStore();
        var tier = await store.CreateClaimType(new GalviZa.Identity.SSOClaimType { Id = Guid.NewGuid().ToString(), Name = "tier", ValueType = SSOClaimValueType.Enum, IsReserved = true, AllowedValues = ["gold", "silver"] });
        tier.AllowedValues = ["gold"];
        await Assert.ThrowsAsync<UpdatingReservedClaimTypeException>(() => store.UpdateClaimType(tier));

        // A bulk update renames no type, a reserved one least of all.
        var reserved = (await store.GetAllClaimTypes()).First(x => x.IsReserved && x.Name != "tier");
        var name = reserved.Name;
        reserved.Name = "renamed_reserved";
        await Assert.ThrowsAsync<CannotUpdateClaimTypeNameException>(() => store.BulkUpdateClaimTypes([reserved]));
        Assert.Contains(await store.GetAllClaimTypes(), x => x.Id == reserved.Id && x.Name == name);
    }

    [Fact]
    public async Task Claims_of_seeded_and_custom_types_are_set_on_a_user_and_checked_against_their_type()
    {
        await using var scope = host.Program.Scope();
        await scope.ServiceProvider.GetRequiredService<IClaimTypesInternalController>().Create(new CreateClaimTypeDto { Name = "employee_number", ValueType = "Int", UserEditable = true });
        var users = scope.ServiceProvider.GetRequiredService<IUsersInternalController>();
        var subject = await CreateUser(scope.ServiceProvider, "dave");

        Assert.IsType<OkResult>(await users.AddClaim(subject, new ClaimDto("employee_number", "42")));
        Assert.IsType<BadRequestObjectResult>(await users.AddClaim(subject, new ClaimDto("employee_number", "forty-two")));
        // The console's user edit sends back the claims it read, email_verified (a seeded Boolean type) changed.
        var edited = Value<UserDto>(await users.GetByIdentifier(subject));
        edited.Claims.Single(x => x.Type == "email_verified").Value = "true";
        Assert.IsType<OkObjectResult>(await users.Update(subject, edited));

        var claims = Value<UserDto>(await users.GetByIdentifier(subject)).Claims.Select(x => (x.Type, x.Value));
        Assert.Equal([("email_verified", "true"), ("employee_number", "42")], claims.Where(x => x.Type is "email_verified" or "employee_number").OrderBy(x => x.Type));
    }

    [Fact]
    public async Task An_update_is_applied_to_the_user_its_route_names_whatever_subject_the_body_holds()
    {
        await using var scope = host.Program.Scope();
        var users = scope.ServiceProvider.GetRequiredService<IUsersInternalController>();
        var (helen, ivan) = (await CreateUser(scope.ServiceProvider, "helen"), await CreateUser(scope.ServiceProvider, "ivan"));
        var body = Value<UserDto>(await users.GetByIdentifier(helen));
        (body.Subject, body.Email) = (ivan, "changed@example.com");

        Assert.IsType<OkObjectResult>(await users.Update(helen, body));

        Assert.Equal("ivan@example.com", Value<UserDto>(await users.GetByIdentifier(ivan)).Email);
        Assert.Equal("changed@example.com", Value<UserDto>(await users.GetByIdentifier(helen)).Email);
    }

    [Fact]
    public async Task A_claim_changed_on_a_user_read_from_the_store_is_saved()
    {
        await using var scope = host.Program.Scope();
        var subject = await CreateUser(scope.ServiceProvider, "gina");
        Assert.IsType<OkResult>(await scope.ServiceProvider.GetRequiredService<IUsersInternalController>().AddClaim(subject, new ClaimDto("nickname", "Gigi")));
        var store = scope.ServiceProvider.GetRequiredService<ISSOStoreFactory>().CreateUserStore();

        var user = await store.FindUserById(subject);
        user!.Claims.Single(x => x.ClaimType == "nickname").ClaimValue = "Gee";
        await store.UpdateUser(user);

        Assert.Equal("Gee", (await store.FindUserById(subject))!.Claims.Single(x => x.ClaimType == "nickname").ClaimValue);
    }

    [Fact]
    public async Task A_user_without_a_username_is_refused_and_not_stored()
    {
        await using var scope = host.Program.Scope();
        var store = scope.ServiceProvider.GetRequiredService<ISSOStoreFactory>().CreateUserStore();
        var before = await store.GetUsersCount();

        var result = await scope.ServiceProvider.GetRequiredService<IUsersInternalController>().Create(new CreateUserDto { Username = "", Email = "nobody@example.com", Password = "Passw0rd!" });

        Assert.IsType<BadRequestObjectResult>(result);
        Assert.Equal(before, await store.GetUsersCount());
    }
}
