using System.Reflection;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Duende.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Validators;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.BusinessLogic.Validators;
using Cydetra.CustomIdentity.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.BusinessLogic;

/// <summary>
/// The client service as the clients controller gets it (IClientServiceFactory.Create, wired as the
/// program registers it), on SQLite through the Duende stand-in's configuration model. No licence
/// key is configured, so the starter mode's client quota applies.
/// </summary>
public class ClientServiceTests
{
    /// <summary>
    /// Both option sets use the same connection, so every context the factories make later sees the
    /// schema created here.
    /// </summary>
    private static async Task<IClientService> Service(SqliteConnection connection)
    {
        var normalizer = new UpperInvariantLookupNormalizer();
        var extended = new DbContextOptionsBuilder<DuendeExtendedConfigurationDbContext>().UseSqlite(connection).Options;
        var operational = new DbContextOptionsBuilder<PersistedGrantDbContext>().UseSqlite(connection).Options;
        // The schema is made once, through the all-configuration context. EnsureCreated does
        // nothing when the database already has tables, so a second call through another context
        // would add none.
        await using (var context = new DuendeAllConfigurationDbContext(extended, new ConfigurationStoreOptions()))
        {
            await context.Database.EnsureCreatedAsync();
        }

        var configuration = Configuration();
        var storeOptions = new DuendeStoreOptionsFactory(configuration);
        var unitOfWork = new DuendeIdentityServerUnitOfWorkFactory(extended, operational, storeOptions,
            NullLogger<DuendeIdentityServerUnitOfWork>.Instance, normalizer, TimeProvider.System);
        // The consent and SSO stores only answer with defaults; the quota comes from the real
        // client quota service over the same database.
        var licence = new LicenseValidationService(new AdminUiLicenseValidator(Defaults.Of<IStarterModeConsentStore>()),
            configuration, Defaults.Of<ISSOStoreFactory>(), new DuendeClientQuotaService(unitOfWork),
            new MemoryCache(new MemoryCacheOptions()), NullLogger<LicenseValidationService>.Instance);

        return new ClientServiceFactory(unitOfWork, new ClientValidator(), new DuendeGenericClientMapper(), normalizer, licence,
            new DuendeDatabaseValidator(extended, storeOptions)).Create();
    }

    // The console's configuration as AddAdminUI builds it from the Duende settings (no licence key).
    internal static IAdminUIConfiguration Configuration() => (IAdminUIConfiguration)Activator.CreateInstance(
        typeof(DuendeAdminUISettings).Assembly.GetType("GalviZa.Manager.BusinessLogic.Configuration.AdminUIConfiguration"),
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
        [new DuendeAdminUISettings { FeatureFlagOptions = new(), WebhookOptions = new() }, new AdminUIMigrationSettings()], null);

    private static NewGenericWizardClient Client(string id) => new()
    {
        ClientType = GenericClientType.ServerSidePKCE,
        ClientId = id,
        ClientName = "App " + id,
        RedirectUris = ["https://localhost/" + id],
        Secrets = [new Secret { Type = "SharedSecret", Value = "s3cret" }]
    };

    [Fact]
    public async Task A_client_created_from_a_template_is_found_again_with_its_secret_hashed()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var service = await Service(connection);

        var result = await service.WizardCreate(Client("web"));

        Assert.True(result.Succeeded, string.Join("; ", result.Errors.Select(x => x.Description)));
        var found = await service.GetByClientId("web");
        Assert.Equal("App web", found.ClientName);
        Assert.Contains("https://localhost/web", found.RedirectUris);
        // The stored secret must be the Base64 of the SHA-256 of the plain secret's UTF-8 bytes.
        // Any other hashing or encoding fails here.
        Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData("s3cret"u8.ToArray())), found.ClientSecrets.Single().Value);
        Assert.Equal(found.Id, (await service.GetByIdOrClientId(found.Id)).Id);
    }

    [Fact]
    public async Task A_second_client_with_the_same_id_and_a_client_past_the_starter_quota_are_refused()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var service = await Service(connection);
        Assert.True((await service.WizardCreate(Client("app0"))).Succeeded);
        Assert.Equal(ErrorCodeConstants.ClientErrors.ClientIdConflict, (await service.WizardCreate(Client("app0"))).Errors.Single().Code);
        // With app0, app1 to app3 make four clients. This test expects the fifth, app4, to be
        // refused by the starter quota.
        for (var i = 1; i < 4; i++)
        {
            Assert.True((await service.WizardCreate(Client("app" + i))).Succeeded);
        }

        Assert.Equal(ErrorCodeConstants.ClientErrors.QuotaReached, (await service.WizardCreate(Client("app4"))).Errors.Single().Code);
        Assert.Null(await service.GetByClientId("app4"));
        // A page of 10 holds them all, so a total of 4 shows that neither the duplicate nor the
        // refused client was stored.
        Assert.Equal(4, (await service.Get(new GalviZa.Manager.BusinessLogic.Shared.Models.Pagination(1, 10))).TotalCount);
    }
}

/// <summary>
/// A stand-in for a dependency whose answers don't matter here: every call returns the type's
/// default (a completed task of it, or another such stand-in for an interface).
/// </summary>
public class Defaults : DispatchProxy
{
    /// <summary>
    /// DispatchProxy only proxies interfaces, so Of with a class type throws.
    /// </summary>
    public static T Of<T>() where T : class => Create<T, Defaults>();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        var type = targetMethod.ReturnType;
        if (type == typeof(Task))
        {
            return Task.CompletedTask;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            // The result type is known only at run time, so Task.FromResult is closed over it by
            // reflection. An interface result gets another proxy, made only when the call is
            // answered.
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, [Value(result)]);
        }

        return Value(type);
    }

    /// <summary>
    /// void counts as a value type but cannot be instantiated, so it gives null. A ValueTask or
    /// ValueTask&lt;T&gt; result comes back as its default, which is already completed.
    /// </summary>
    private static object Value(Type type) =>
        type.IsInterface ? typeof(Defaults).GetMethod(nameof(Of)).MakeGenericMethod(type).Invoke(null, null)
        : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
}
