using System.Security.Claims;
using GalviZa.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Security.Tests.Identity;

public class GalviZaStoresTests
{
    // One unit of work as the business logic opens it: a scope with its own context and managers;
    // the stores only stage changes, so each step ends with SaveChanges (the unit of work's commit).
    private static async Task Step(ServiceProvider provider, Func<UserManager<GalviZaUser>, RoleManager<GalviZaRole>, GalviZaDbContext, Task> step)
    {
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<GalviZaDbContext>();
        await step(scope.ServiceProvider.GetRequiredService<UserManager<GalviZaUser>>(), scope.ServiceProvider.GetRequiredService<RoleManager<GalviZaRole>>(), context);
        await context.SaveChangesAsync();
    }

    private static ServiceProvider Provider(SqliteConnection connection)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddGalviZaAdminUiConfiguration(options => options.UseSqlite(connection));
        var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        // The schema is created in a scope disposed before returning. The caller's open connection
        // keeps the database alive.
        scope.ServiceProvider.GetRequiredService<GalviZaDbContext>().Database.EnsureCreated();
        return provider;
    }

    [Fact]
    public async Task A_user_with_a_role_and_a_claim_is_created_found_changed_and_deleted()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var provider = Provider(connection);
        // Set in the second step and read by later ones. The steps run strictly in order.
        string userId = null;

        await Step(provider, async (users, roles, context) =>
        {
            // The department claim type is defined first, since a claim of an undefined type is
            // refused.
            context.ClaimTypes.Add(new GalviZaClaimType { Id = "dept", Name = "department", NormalizedName = "DEPARTMENT", ValueType = GalviZaClaimValueType.string_type });
            Assert.True((await roles.CreateAsync(new GalviZaRole("Auditors"))).Succeeded);
        });
        await Step(provider, async (users, roles, context) =>
        {
            var user = new GalviZaUser("alice") { Email = "alice@example.com", FirstName = "Alice" };
            user.Claims.Add(new GalviZaClaim { UserId = user.Id, ClaimType = "department", ClaimValue = "sales" });
            Assert.True((await users.CreateAsync(user)).Succeeded);
            userId = user.Id;
        });
        await Step(provider, async (users, roles, context) =>
        {
            // Looked up in lower case: role names are compared normalized.
            var role = await roles.FindByNameAsync("auditors");
            // The user joins the role through the role's Users collection and the role manager.
            role.Users.Add(new GalviZaUserRole { UserId = userId, RoleId = role.Id });
            Assert.True((await roles.UpdateAsync(role)).Succeeded);
        });

        await Step(provider, async (users, roles, context) =>
        {
            // Upper case finds alice by her normalized name.
            var found = await users.FindByNameAsync("ALICE");
            Assert.Equal("Auditors", Assert.Single(found.Roles).Role.Name);
            Assert.Equal("sales", Assert.Single(found.Claims).ClaimValue);
            // The same instance, as both lookups go through one context that tracks the user.
            Assert.Same(found, await users.FindByEmailAsync("alice@example.com"));

            // As the business logic updates a user: adding claims stamps the user again, so the
            // stamp read on load is put back before the update is checked against the row.
            var loadedStamp = found.ConcurrencyStamp;
            found.FirstName = "Ally";
            await users.AddClaimsAsync(found, new[] { new Claim("department", "hr") });
            // The old claim is removed from the collection, so only department:hr is left to save.
            found.Claims.Remove(found.Claims.Single(c => c.ClaimValue == "sales"));
            found.ConcurrencyStamp = loadedStamp;
            Assert.True((await users.UpdateAsync(found)).Succeeded);
        });
        await Step(provider, async (users, roles, context) =>
        {
            var changed = await users.FindByIdAsync(userId);
            Assert.Equal("Ally", changed.FirstName);
            Assert.Equal(new[] { "department:hr" }, (await users.GetClaimsAsync(changed)).Select(c => c.Type + ":" + c.Value));
            Assert.Single(await users.GetUsersInRoleAsync("AUDITORS"));
            Assert.True((await users.DeleteAsync(changed)).Succeeded);
        });

        // A delete only marks the user: it is hidden from lookups until a hard delete removes it.
        await Step(provider, async (users, roles, context) =>
        {
            Assert.Null(await users.FindByIdAsync(userId));
            var deleted = await context.Users.SingleAsync(u => u.Id == userId);
            Assert.True(deleted.IsDeleted);
            // A soft delete also clears the password hash.
            Assert.Null(deleted.PasswordHash);
            // A store on the same context. The step's SaveChanges commits the removal.
            await new GalviZaUserStore(context).HardDeleteAsync(deleted, default);
        });
        await Step(provider, async (users, roles, context) =>
        {
            // The user's claims and role links go with the user; the role itself stays.
            Assert.Empty(context.Users);
            Assert.Empty(context.UserClaims);
            Assert.Empty(context.UserRoles);
            Assert.NotNull(await roles.FindByNameAsync("AUDITORS"));
        });
    }

    [Fact]
    public async Task A_claim_of_a_type_that_is_not_defined_is_refused()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var provider = Provider(connection);

        await Step(provider, async (users, roles, context) =>
        {
            var user = new GalviZaUser("bob");
            Assert.True((await users.CreateAsync(user)).Succeeded);
            // An undefined claim type throws rather than returning a failed IdentityResult.
            await Assert.ThrowsAsync<InvalidOperationException>(() => users.AddClaimAsync(user, new Claim("unknown", "x")));
        });
    }
}
