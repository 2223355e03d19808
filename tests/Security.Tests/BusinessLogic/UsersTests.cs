using System.Reflection;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using GalviZa.Manager.BusinessLogic.Services.CsvService;
using GalviZa.Manager.BusinessLogic.Services.UserService;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Cydetra.CustomIdentity.Models;
using Xunit;

namespace Security.Tests.BusinessLogic;

public class UsersTests
{
    // The clients' store, the webhooks and the CSV reader are not on this path.
    private class NoClients : IClientQuotaService
    {
        public Task<int> GetClientQuotaRemaining(int maxClients, int clientsBeingAdded = 0) => Task.FromResult(maxClients - clientsBeingAdded);
    }

    internal class Unused : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new InvalidOperationException(targetMethod.Name);
    }

    [Fact]
    public async Task A_user_created_through_the_user_service_is_found_again()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var dbOptions = new DbContextOptionsBuilder<GalviZaDbContext>().UseSqlite(connection).Options;
        using (var context = new GalviZaDbContext(dbOptions)) context.Database.EnsureCreated();

        // The console's configuration as the program builds it from its settings.
        var settings = new DuendeAdminUISettings(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["DbProvider"] = "Sqlite" }).Build());
        var configuration = (IAdminUIConfiguration)Activator.CreateInstance(typeof(IAdminUIConfiguration).Assembly.GetType("GalviZa.Manager.BusinessLogic.Configuration.AdminUIConfiguration"), settings, new AdminUIMigrationSettings());

        var normalizer = new UpperInvariantLookupNormalizer();
        var userManagers = new GalviZaUserManagerFactory(Options.Create(new IdentityOptions()), configuration, new PasswordHasher<GalviZaUser>(), [], [new PasswordValidator<GalviZaUser>()],
            normalizer, new IdentityErrorDescriber(), null, NullLogger<GalviZaUserManager>.Instance);
        var roleManagers = new GalviZaRoleManagerFactory([], normalizer, new IdentityErrorDescriber(), NullLogger<GalviZaRoleManager>.Instance);
        var unitsOfWork = new IdentityUnitOfWorkFactory(userManagers, roleManagers, dbOptions, normalizer);
        var stores = new SSOStoreFactory(unitsOfWork, new LegacyUserQueryFactory(unitsOfWork, configuration), normalizer);
        var licensing = new LicenseValidationService(new AdminUiLicenseValidator(new StarterModeConsentSettingsStore(configuration, TimeProvider.System)), configuration, stores,
            new NoClients(), new MemoryCache(new MemoryCacheOptions()), NullLogger<LicenseValidationService>.Instance);
        IUserService users = new UserService(stores, normalizer, licensing, DispatchProxy.Create<IWebhookConfigurationService, Unused>(), DispatchProxy.Create<IUserRegistrationService, Unused>(),
            DispatchProxy.Create<IWebhookService, Unused>(), new ClaimTypeService(stores, normalizer), DispatchProxy.Create<ICsvService, Unused>(), NullLogger<UserService>.Instance);

        var created = await users.Create(new User("alice") { Email = "alice@example.com", FirstName = "Alice" }, "Passw0rd!", callRegistrationWebhook: false);

        var found = await users.GetByUserName("alice");
        Assert.Equal((created.Subject, "alice@example.com", "Alice"), (found.Subject, found.Email, found.FirstName));
        var page = await users.Get(new Pagination(1, 10), "ali", new UserState(active: true), new AdvancedFilters(null));
        Assert.Equal(created.Subject, Assert.Single(page.Results).Subject);
    }
}
