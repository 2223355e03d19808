using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;
using Duende.IdentityServer.Stores.Serialization;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using GrantEntity = Duende.IdentityServer.EntityFramework.Entities.PersistedGrant;

namespace Security.Tests.BusinessLogic;

/// <summary>
/// A user's applications and revoking them (the users controller's grant service as the program
/// registers it), on SQLite through the Duende stand-in's configuration and operational models.
/// </summary>
public class GrantsTests
{
    [Fact]
    public async Task Consents_are_listed_per_client_and_revoked_by_client_then_all()
    {
        // An in-memory SQLite database lasts only while its connection is open. Both connections
        // stay open for the whole test, and each one is a separate database, so the configuration
        // and operational models get one each.
        using var configurationDb = new SqliteConnection("DataSource=:memory:");
        using var operationalDb = new SqliteConnection("DataSource=:memory:");
        configurationDb.Open();
        operationalDb.Open();
        var extended = new DbContextOptionsBuilder<DuendeExtendedConfigurationDbContext>().UseSqlite(configurationDb).Options;
        var operational = new DbContextOptionsBuilder<PersistedGrantDbContext>().UseSqlite(operationalDb).Options;
        // The unit of work factory below gets these same options objects, so it sees the tables
        // created here.
        await using (var context = new DuendeAllConfigurationDbContext(extended, new ConfigurationStoreOptions()))
        {
            await context.Database.EnsureCreatedAsync();
        }

        var serializer = new PersistentGrantSerializer();
        await using (var context = new DuendePersistedGrantDbContext(operational, new OperationalStoreOptions()))
        {
            await context.Database.EnsureCreatedAsync();
            // Alice has a web consent, a web refresh token and a cli consent. Bob's consent must
            // still be there after alice's grants are revoked.
            context.PersistedGrants.AddRange(
                Grant("1", "alice", "web", "user_consent", serializer.Serialize(new { ClientId = "web", Scopes = new[] { "openid", "profile" } })),
                Grant("2", "alice", "web", "refresh_token", "{}"),
                Grant("3", "alice", "cli", "user_consent", serializer.Serialize(new { ClientId = "cli", Scopes = new[] { "api" } })),
                Grant("4", "bob", "web", "user_consent", "{}"));
            await context.SaveChangesAsync();
        }

        var factory = new DuendeIdentityServerUnitOfWorkFactory(extended, operational,
            new DuendeStoreOptionsFactory(ClientServiceTests.Configuration()), NullLogger<DuendeIdentityServerUnitOfWork>.Instance,
            new UpperInvariantLookupNormalizer(), TimeProvider.System);
        using (var uow = factory.Create())
        {
            // Only "web" gets a client row, so only its consent can carry a client name. The cli
            // consent is still listed.
            await uow.ClientRepository.Add(new DuendeClient { ClientId = "web", ClientName = "Web App" });
            await uow.Commit();
        }

        var grants = new DuendeGrantService(factory, new DuendePersistedGrantMapper(serializer));

        // Sorted here because the order the service returns is not relied on. Three alice rows
        // give two consents: the refresh token is not a consent.
        var consents = (await grants.GetConsentForSubject("alice")).OrderBy(x => x.ClientId).ToList();
        Assert.Equal(["cli", "web"], consents.Select(x => x.ClientId));
        Assert.Equal(["openid", "profile"], consents[1].Scopes);
        Assert.Equal("Web App", consents[1].ClientName);

        // Only alice's web grants go; her cli consent is still listed afterwards.
        Assert.True((await grants.RevokeClient("alice", "web")).Succeeded);
        Assert.Equal("cli", (await grants.GetConsentForSubject("alice")).Single().ClientId);
        Assert.True((await grants.RevokeAll("alice")).Succeeded);
        Assert.Empty(await grants.GetConsentForSubject("alice"));
        Assert.Single(await grants.GetConsentForSubject("bob"));
    }

    /// <summary>
    /// Expiration is an hour ahead, so no row expires while the test runs.
    /// </summary>
    private static GrantEntity Grant(string key, string subject, string client, string type, string data) => new()
    {
        Key = key, SubjectId = subject, ClientId = client, Type = type, Data = data,
        CreationTime = DateTime.UtcNow, Expiration = DateTime.UtcNow.AddHours(1)
    };
}
