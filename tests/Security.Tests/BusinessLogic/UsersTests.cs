using System.Reflection;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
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
    // The clients' store and the webhook calls are not on these paths.
    private class NoClients : IClientQuotaService
    {
        /// <summary>
        /// The quota never limits: the remaining count is max minus those being added, e.g. 10 and
        /// 1 give 9.
        /// </summary>
        public Task<int> GetClientQuotaRemaining(int maxClients, int clientsBeingAdded = 0) => Task.FromResult(maxClients - clientsBeingAdded);
    }

    /// <summary>
    /// For services these paths must not reach. Any call throws with the member's name, so a
    /// failure names what was reached.
    /// </summary>
    internal class Unused : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new InvalidOperationException(targetMethod.Name);
    }

    // Webhooks are configured but none is enabled.
    internal class NoWebhooks : DispatchProxy
    {
        /// <summary>
        /// Every member returns a completed task of a default configuration. This only fits members
        /// whose return type accepts that task.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) => Task.FromResult(new WebhookConfiguration());
    }

    private static IUserService Users(SqliteConnection connection)
    {
        var dbOptions = new DbContextOptionsBuilder<GalviZaDbContext>().UseSqlite(connection).Options;
        // The schema is created before any factory uses the options. The caller's open connection
        // keeps the database alive.
        using (var context = new GalviZaDbContext(dbOptions)) context.Database.EnsureCreated();

        // The console's configuration as the program builds it from its settings.
        var settings = new DuendeAdminUISettings(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["DbProvider"] = "Sqlite" }).Build());
        // The type is found by its full name at run time. Renaming or moving it fails here, not at
        // compile time.
        var configuration = (IAdminUIConfiguration)Activator.CreateInstance(typeof(IAdminUIConfiguration).Assembly.GetType("GalviZa.Manager.BusinessLogic.Configuration.AdminUIConfiguration"), settings, new AdminUIMigrationSettings());

        var normalizer = new UpperInvariantLookupNormalizer();
        // Default IdentityOptions and one password validator. "Passw0rd!" meets the default rules:
        // six characters or more, a digit, an upper and a lower case letter, and a
        // non-alphanumeric character.
        var userManagers = new GalviZaUserManagerFactory(Options.Create(new IdentityOptions()), configuration, new PasswordHasher<GalviZaUser>(), [], [new PasswordValidator<GalviZaUser>()],
            normalizer, new IdentityErrorDescriber(), null, NullLogger<GalviZaUserManager>.Instance);
        var roleManagers = new GalviZaRoleManagerFactory([], normalizer, new IdentityErrorDescriber(), NullLogger<GalviZaRoleManager>.Instance);
        var unitsOfWork = new IdentityUnitOfWorkFactory(userManagers, roleManagers, dbOptions, normalizer);
        var stores = new SSOStoreFactory(unitsOfWork, new LegacyUserQueryFactory(unitsOfWork, configuration), normalizer);
        var licensing = new LicenseValidationService(new AdminUiLicenseValidator(new StarterModeConsentSettingsStore(configuration, TimeProvider.System)), configuration, stores,
            new NoClients(), new MemoryCache(new MemoryCacheOptions()), NullLogger<LicenseValidationService>.Instance);
        // The registration and webhook services throw on any call, so a user-service path under
        // test must not reach them.
        return new UserService(stores, normalizer, licensing, DispatchProxy.Create<IWebhookConfigurationService, NoWebhooks>(), DispatchProxy.Create<IUserRegistrationService, Unused>(),
            DispatchProxy.Create<IWebhookService, Unused>(), new ClaimTypeService(stores, normalizer), new CsvService(), NullLogger<UserService>.Instance);
    }

    [Fact]
    public async Task A_user_created_through_the_user_service_is_found_again()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var users = Users(connection);

        // With the registration proxy throwing, this passes only if creation reaches no
        // registration member.
        var created = await users.Create(new User("alice") { Email = "alice@example.com", FirstName = "Alice" }, "Passw0rd!", callRegistrationWebhook: false);

        var found = await users.GetByUserName("alice");
        Assert.Equal((created.Subject, "alice@example.com", "Alice"), (found.Subject, found.Email, found.FirstName));
        // "ali" matches alice as part of the name. The query asks for page 1 of 10, active users
        // only.
        var page = await users.Get(new Pagination(1, 10), "ali", new UserState(active: true), new AdvancedFilters(null));
        Assert.Equal(created.Subject, Assert.Single(page.Results).Subject);
    }

    [Fact]
    public async Task Bulk_creation_from_a_csv_file_creates_the_valid_rows_and_returns_the_others_as_a_failure_file()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var users = Users(connection);
        // The second row repeats the user name, so only the first row can create bob.
        var csv = System.Text.Encoding.UTF8.GetBytes("username,email\r\nbob,bob@example.com\r\nbob,bob2@example.com\r\n");
        var file = new Microsoft.AspNetCore.Http.FormFile(new MemoryStream(csv), 0, csv.Length, "file", "users.csv");

        var result = await users.ImportFromFile(file);

        Assert.Null(result.Error);
        Assert.Equal("bob", Assert.Single(result.CreatedUsers).Username);
        // Both line endings are accepted. The failure file repeats the header, and each failed row
        // gets an extra column after its own values.
        var failures = System.Text.Encoding.UTF8.GetString(result.FailedImportsFile).Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("username,email", failures[0]);
        Assert.StartsWith("bob,bob2@example.com,", Assert.Single(failures[1..]));
    }

    [Fact]
    public async Task A_csv_row_shorter_than_the_header_is_imported_with_the_missing_columns_empty()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var users = Users(connection);
        // Carol's row lacks the given_name column. It is still created, and no failure file is
        // produced at all: null, not empty.
        var csv = System.Text.Encoding.UTF8.GetBytes("username,email,given_name\r\ncarol,carol@example.com\r\ndan,dan@example.com,Dan\r\n");
        var file = new Microsoft.AspNetCore.Http.FormFile(new MemoryStream(csv), 0, csv.Length, "file", "users.csv");

        var result = await users.ImportFromFile(file);

        Assert.Null(result.FailedImportsFile);
        Assert.Equal(["carol", "dan"], result.CreatedUsers.Select(x => x.Username));
    }
}
