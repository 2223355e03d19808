/*
 * Registers an admin UI into an ASP.NET Core host, starts it, and exposes helpers on
 * WebApplication for migrations, schema checks, connection tests, license checks and
 * bootstrapping. AddAdminUI builds the configuration and optionally runs an options callback on
 * it, then validates it and registers it as a singleton. It then runs Startup.ConfigureServices
 * and registers the migration services. Two static fields carry state from AddAdminUI into
 * UseAdminUI, so AddAdminUI must run first or UseAdminUI throws. UseAdminUI runs
 * Startup.Configure, migrations when configured, starter-mode consent cleanup and a
 * license-implementation check, in that order. The WebApplication helpers copy their inputs onto
 * the IAdminUISetConfiguration singleton and hand argument arrays to CliProcessRunner.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Exceptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.CLI;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.MigrationRunner.SchemaCheck;
using GalviZa.Manager.UI.Hosting.IdentityServerDuende;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using CYDETRA.Audit.EF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Identity;
using GalviZa.Shared.DbContexts;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.WsFederation.EntityFramework.DbContexts;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection
{
    public static class AdminUIExtensions
    {
        /// <summary>
        /// Created only on the first AddAdminUI call and then reused, so a later call overwrites
        /// the configuration field but keeps the Startup built from the first configuration.
        /// </summary>
        private static Startup startup;
        /// <summary>
        /// Set by every AddAdminUI call and also registered as the IAdminUIConfiguration singleton;
        /// UseAdminUI treats null here as AddAdminUI never having run.
        /// </summary>
        private static IAdminUIConfiguration configuration;

        /// <summary>
        /// Reads IConfiguration from a provider built over the registrations made so far, and
        /// passes usingAdminUIPackage as true so TryRunMigrations can act at UseAdminUI time.
        /// </summary>
        public static AdminUIBuilder AddAdminUI(this IServiceCollection services, Action<AdminUIOptions> options = null)
        {
            var serviceProvider = services.BuildServiceProvider();
            var config = serviceProvider.GetService<IConfiguration>();

            return services.AddAdminUI(new AdminUISettings(config), new AdminUIMigrationSettings(), options, true);
        }

        /// <summary>
        /// Same path as the options overload but with caller-supplied settings, default migration
        /// settings and no callback.
        /// </summary>
        public static AdminUIBuilder AddAdminUI(this IServiceCollection services, IAdminUISettings settings)
        {
            return services.AddAdminUI(settings, new AdminUIMigrationSettings(), null, true);
        }

        /// <summary>
        /// Passes usingAdminUIPackage as false, which makes TryRunMigrations return early during
        /// UseAdminUI.
        /// </summary>
        internal static AdminUIBuilder AddAdminUI(this IServiceCollection services, IAdminUISettings settings,
            IAdminUIMigrationSettings migrationSettings)
        {
            return services.AddAdminUI(settings, migrationSettings, null, false);
        }

        /// <summary>
        /// All public and internal AddAdminUI overloads end here; the returned AdminUIBuilder wraps
        /// the same service collection for further chaining.
        /// </summary>
        private static AdminUIBuilder AddAdminUI(this IServiceCollection services, IAdminUISettings settings, IAdminUIMigrationSettings migrationSettings, Action<AdminUIOptions> options, bool usingAdminUIPackage)
        {
            // Assigned to the static field before anything else so UseAdminUI can later find it.
            configuration = new AdminUIConfiguration(settings, migrationSettings)
            {
                UsingAdminUIPackage = usingAdminUIPackage
            };

            if (options != null)
            {
                // The callback runs before Validate, so values it sets are validated too.
                options(configuration as AdminUIOptions);
            }

            configuration.Validate();

            // Registering this exact instance means later resolutions of IAdminUIConfiguration see
            // any changes made to the static field's object.
            services.AddSingleton(configuration);

            var setConfiguration = new AdminUISetConfiguration(configuration as AdminUIConfiguration);
            // With a Custom identity type the bootstrap starts disabled; RunBootstrapper sets
            // DisableBootstrap back to false before it runs.
            if (configuration.IdentityType == IdentityType.Custom)
            {
                setConfiguration.DisableBootstrap = true;
            }

            services.AddSingleton<IAdminUISetConfiguration>(setConfiguration);

            if (startup == null)
            {
                // Only the first call constructs Startup; see the startup field.
                startup = new Startup(configuration);
            }

            startup.ConfigureServices(services);

            // Migration services are added after Startup.ConfigureServices, so they appear later
            // in the collection than anything Startup registers.
            ConfigureMigrationServices(services, configuration);

            return new AdminUIBuilder(services);
        }


        /// <summary>
        /// Resolves every registration of both license interfaces and throws if any is not an
        /// AdminUILicenseValidator or LicenseValidationService (or a derived type); with no
        /// registrations Any is false and nothing is thrown.
        /// </summary>
        private static IApplicationBuilder ValidateLicensingImpl(this IApplicationBuilder applicationBuilder)
        {
            // This builder property holds the application's root service provider, which is the
            // provider the scope below is created from.
            var provider = (IServiceProvider) applicationBuilder.Properties["application.Services"];
            var scope = provider.CreateScope();

            var licenseValidators = scope.ServiceProvider.GetServices<IAdminUILicenseValidator>();
            if (licenseValidators.Any(x => x is not AdminUILicenseValidator))
                throw new UnexpectedLicenseValidationException("Unexpected Implementations of IAdminUILicenseValidator, must only use Northwind implementation");
            
            var licenseValidationServices = scope.ServiceProvider.GetServices<ILicenseValidationService>();
            if (licenseValidationServices.Any(x => x is not LicenseValidationService))
                throw new UnexpectedLicenseValidationException("Unexpected Implementations of ILicenseValidationService, must only use Northwind implementation");

            return applicationBuilder;
        }

        public static IApplicationBuilder UseAdminUI(this IApplicationBuilder appBuilder)
        {
            // Both fields are set only by AddAdminUI, so this guard catches UseAdminUI being
            // called without it.
            if (!(configuration != null && startup != null))
            {
                throw new AdminUIRegistrationException(
                    "AdminUI services registration not found. Please ensure AddAdminUI has been called on your service collection.");
            }

            var serviceProvider = (IServiceProvider)appBuilder.Properties["application.Services"];

            // Always run initial service setup
            startup.Configure(appBuilder, serviceProvider.GetService<IWebHostEnvironment>());

            // NOTE: The following bits are run during all startup invocations of the admin UI having been added into a project.
            // NOTE: these methods will run each time, but return early for console calls to be quick.

            TryRunMigrations(serviceProvider);

            // Wait gives up after 5000 ms and its result is ignored, so startup continues while a
            // slow cleanup keeps running; exceptions inside the task are swallowed there, so Wait
            // does not rethrow them.
            var task = appBuilder.TryDeleteStarterModeConsent();
            task.Wait(5000); // Barrier for this call to wait for up to 5 seconds

            // Runs last, after migrations and consent cleanup, and any exception it throws aborts
            // UseAdminUI.
            ValidateLicensingImpl(appBuilder);

            return appBuilder;
        }

        /// <summary>
        /// MigrationType.None returns before any setting is touched; otherwise each supplied option
        /// is also written to the shared IAdminUISetConfiguration singleton, and a timeout of 0
        /// (the default) leaves the stored timeout unchanged.
        /// </summary>
        public static void RunMigrations(this WebApplication app, MigrationType migrationType, bool takeControl = false,
            DatabaseType? databaseType = default, int timeout = default, string migrationConnectionString = default)
        {
            if (migrationType == MigrationType.None) return;

            var adminUISettings = app.Services.GetRequiredService<IAdminUISetConfiguration>();

            // The enum member's name is used as the migration value both in the arguments and in
            // MigrationToRun.
            var migrationToRun = migrationType.ToString();
            var args = new string[] { "-migrate", migrationToRun };

            // Stored on the singleton so the value is available from the same service provider
            // that is handed to CliProcessRunner.
            adminUISettings.MigrationToRun = migrationToRun;

            if (databaseType.HasValue)
            {
                var dbProvider = databaseType.ToString();
                adminUISettings.MigrationDbProvider = dbProvider;
                args.Append("-dbProvider");
                args.Append(dbProvider);
            }

            // Migrate helper function will pull out the default connection string if none is set, or use any previously set connection string (from startup).
            if (!string.IsNullOrWhiteSpace(migrationConnectionString))
            {
                adminUISettings.MigrationConnectionString = migrationConnectionString;
                args.Append("-connectionString");
                args.Append(migrationConnectionString);
            }

            if (timeout != default)
            {
                adminUISettings.TimeOutLengthInSeconds = timeout;
                args.Append("-timeout");
                args.Append(timeout.ToString());
            }

            if (takeControl)
            {
                // Only true is ever written here; passing false leaves any previously stored
                // TakeControlOfMigrations value as it was.
                adminUISettings.TakeControlOfMigrations = true;
                args.Append("-takeControl");
            }

            RunMigrations(app, args);
        }

        /// <summary>
        /// Resolves the configuration from DI (this local shadows the static field), validates it,
        /// re-enables bootstrap and awaits RunBootstrapperIfConfigured with the scoped provider.
        /// </summary>
        public static async Task RunBootstrapper(this WebApplication app)
        {
            var scopeFactory = app.Services.GetService<IServiceScopeFactory>();
            var scope = scopeFactory.CreateScope();

            var configuration = scope.ServiceProvider.GetService<IAdminUIConfiguration>();
            
            configuration.Validate();

            var setConfiguration = scope.ServiceProvider.GetService<IAdminUISetConfiguration>();
            // Overrides the DisableBootstrap = true that AddAdminUI sets for the Custom identity
            // type.
            setConfiguration.DisableBootstrap = false;

            await configuration.RunBootstrapperIfConfigured(scope.ServiceProvider);
        }

        /// <summary>
        /// Forwards a prepared argument array straight to the CLI runner, skipping the settings
        /// updates done by the public overload.
        /// </summary>
        internal static void RunMigrations(this WebApplication app, string[] args)
        {
            GalviZa.Manager.UI.Extensions.DependencyInjection.AdminUIExtensions.RunMigrations(args,
                app.Services);
        }

        /// <summary>
        /// Every migration path, both the explicit helpers and TryRunMigrations at startup, funnels
        /// into this one CliProcessRunner call.
        /// </summary>
        private static void RunMigrations(string[] args, IServiceProvider serviceProvider)
        {
            var cliProcess = new CliProcessRunner(args, serviceProvider);
            cliProcess.RunMigrations();
        }

        /// <summary>
        /// Called by all startup/instances of the Admin UI being run as a web-app
        /// </summary>
        /// <param name="serviceProvider"></param>
        private static void TryRunMigrations(IServiceProvider serviceProvider)
        {
            // Resolved from the root provider passed in by UseAdminUI, not from a scope.
            var configService = serviceProvider.GetService<IAdminUIConfiguration>();
            var setConfig = serviceProvider.GetService<IAdminUISetConfiguration>();

            // fail fast if this is a migration run by the CLI
            if (!configService.UsingAdminUIPackage || configService.MigrationOptions == MigrationOptions.None) return;

            // For example a MigrationOptions value produces the arguments "-migrate" followed by
            // that member's name, the same shape RunMigrations builds from MigrationType.
            var migrationToRun = configService.MigrationOptions.ToString();
            var args = new string[] {"-migrate", migrationToRun};

            setConfig.MigrationToRun = migrationToRun;

            RunMigrations(args, serviceProvider);
        }

        /// <summary>
        /// Stores the connection string on the shared settings and also passes it as the value
        /// after "-test".
        /// </summary>
        public static void RunConnectionCheck(this WebApplication app,
            string connectionString)
        {
            var adminUiSettings = app.Services.GetRequiredService<IAdminUISetConfiguration>();

            adminUiSettings.MigrationConnectionString = connectionString;

            RunConnectionCheck(app, new string[] {"-test", connectionString});
        }

        /// <summary>
        /// Builds a CliProcessRunner over the application's services and runs its database
        /// connection test with the given arguments.
        /// </summary>
        internal static void RunConnectionCheck(this WebApplication app, string[] args)
        {
            var cliProcess = new CliProcessRunner(args, app.Services);
            cliProcess.TestDbConnection();
        }

        /// <summary>
        /// Mirrors RunMigrations with "-schema" instead of "-migrate", but tests the connection
        /// string with IsNullOrEmpty, so a whitespace-only string is stored here whereas
        /// RunMigrations ignores it.
        /// </summary>
        public static void RunSchemaCheck(this WebApplication app, MigrationType schemaType,
            DatabaseType? databaseType = default, string migrationConnectionString = default)
        {
            // None returns before any setting is written.
            if (schemaType == MigrationType.None) return;

            var adminUiSettings = app.Services.GetRequiredService<IAdminUISetConfiguration>();

            var migrationToRun = schemaType.ToString();
            var args = new string[] { "-schema", migrationToRun };

            adminUiSettings.MigrationToRun = migrationToRun;

            if (databaseType.HasValue)
            {
                var dbProvider = databaseType.ToString();
                adminUiSettings.MigrationDbProvider = dbProvider;
                args.Append("-dbProvider");
                args.Append(dbProvider);
            }

            if (!string.IsNullOrEmpty(migrationConnectionString))
            {
                adminUiSettings.MigrationConnectionString = migrationConnectionString;
                args.Append("-connectionString");
                args.Append(migrationConnectionString);
            }

            RunSchemaCheck(app, args);
        }

        internal static void RunSchemaCheck(this WebApplication app, string[] args)
        {
            var cliProcess = new CliProcessRunner(args, app.Services);
            cliProcess.RunSchemaCheck();
        }

        /// <summary>
        /// A null or whitespace key leaves the previously stored LicenseKey in place; the integer
        /// result comes from CliProcessRunner.RunLicenseKeyValidation.
        /// </summary>
        public static int RunLicenseKeyValidation(this WebApplication app, string licenseKey = null)
        {
            var adminUiSettings = app.Services.GetRequiredService<IAdminUISetConfiguration>();

            // Only the "-validatelicense" flag is passed; the key itself is supplied through the
            // settings singleton, not the arguments.
            var args = new string[] { "-validatelicense" };

            if (!string.IsNullOrWhiteSpace(licenseKey))
            {
                adminUiSettings.LicenseKey = licenseKey;
            }

            return RunLicenseKeyValidation(app, args);
        }

        internal static int RunLicenseKeyValidation(this WebApplication app, string[] args)
        {
            var cliProcess = new CliProcessRunner(args, app.Services);
            return cliProcess.RunLicenseKeyValidation();
        }

        private static Dictionary<string, string> GetWebConfiguration()
        {
            Dictionary<string, string> result = new();
            try
            {
                var doc = new XmlDocument();
                doc.Load($"web.config");

                var nodesEnvironment = doc.GetElementsByTagName("environmentVariable");
                foreach (dynamic node in nodesEnvironment)
                {
                    result.Add(node.Attributes[0].Value, node.Attributes[1].Value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Error: web.config was not found or could not be read");
            }

            return result;
        }

        /// <summary>
        /// Registers, as scoped, one migration options factory per DbContext type and the runners,
        /// checkers and loggers the CliProcessRunner paths resolve.
        /// </summary>
        private static void ConfigureMigrationServices(this IServiceCollection services, IAdminUIConfiguration configuration)
        {
            ////Audit
            services.AddScoped<IMigrationDbContextOptionsFactory<AuditDatabaseContext>, MigrationDbContextOptionsFactory<AuditDatabaseContext>>();

            ////CI Identity
            services.AddScoped<IMigrationDbContextOptionsFactory<GalviZaDbContext>, MigrationDbContextOptionsFactory<GalviZaDbContext>>();

            ////Duende
            services.AddScoped<IMigrationDbContextOptionsFactory<ConfigurationDbContext>, MigrationDbContextOptionsFactory<ConfigurationDbContext>>();
            services.AddScoped<IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext>, MigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext>>();
            services.AddScoped<IMigrationDbContextOptionsFactory<PersistedGrantDbContext>, MigrationDbContextOptionsFactory<PersistedGrantDbContext>>();
            services.AddScoped<IMigrationDbContextOptionsFactory<SamlArtifactDbContext>, MigrationDbContextOptionsFactory<SamlArtifactDbContext>>();
            services.AddScoped<IMigrationDbContextOptionsFactory<SamlConfigurationDbContext>, MigrationDbContextOptionsFactory<SamlConfigurationDbContext>>();
            services.AddScoped<IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext>, MigrationDbContextOptionsFactory<WsFederationConfigurationDbContext>>();
            services.AddScoped<IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext>, MigrationDbContextOptionsFactory<DataProtectionKeyDbContext>>();

            // Extensibility
            services.AddScoped<IMigrationDbContextOptionsFactory<DbContext>, MigrationDbContextOptionsFactory<DbContext>>();

            services.AddScoped<IDuendeMigrationDbContextOptionsFactories, DuendeMigrationDbContextOptionsFactories>();
            services.AddScoped<IDbSchemaService, DbSchemaService>();
            services.AddScoped<IConnectionTester, ConnectionTester>();
            services.AddScoped<ISchemaChecker, SchemaChecker>();
            services.AddScoped<IDbContextInitialMigrationStaticMap, DbContextInitialMigrationStaticMap>();
            services.AddScoped<ISchemaCheckerConfiguration, SchemaCheckerConfiguration>();
            services.AddScoped<IDatabaseMigrator, DatabaseMigrator>();
            services.AddScoped<IMigrationConsoleRunnerLogger, MigrationConsoleRunnerLogger>();
            services.AddScoped<ITestConnectionConsoleRunnerLogger, TestConnectionConsoleLogger>();
            services.AddScoped<ISchemaCheckConsoleRunnerLogger, SchemaCheckConsoleLogger>();
            services.AddScoped<IMigrationHistoryInserter, MigrationHistoryInserter>();
            services.AddScoped<IAdminUIMigrationBuilder, AdminUIMigrationBuilder>();
            services.AddScoped<IAdminUIMigrationRunner, AdminUIMigrationRunner>();
            services.AddScoped<IMigrationConsoleRunner, ConsoleMigrationRunner>();
            services.AddScoped<ICheckSchemaConsoleRunner, ConsoleCheckSchemaRunner>();

            // This is the implementation ValidateLicensingImpl accepts; registering a different
            // IAdminUILicenseValidator elsewhere makes UseAdminUI throw.
            services.AddScoped<IAdminUILicenseValidator, AdminUILicenseValidator>();

            services.AddScoped<IConsoleTestConnectionRunner, ConsoleTestConnectionRunner>();

            services.AddScoped<IProvideMigrationDbContexts, DuendeMigrationDbContextStaticMap>();
            services.AddScoped<IEfSchemaService, DuendeEfSchemaService>();
        }

        /// <summary>
        /// Looks up the license data and, unless the license is in starter mode, deletes the stored
        /// starter-mode consent; every exception, including a missing service, is caught so startup
        /// is not stopped.
        /// </summary>
        internal static async Task TryDeleteStarterModeConsent(this IApplicationBuilder appBuilder)
        {
            try
            {
                var provider = (IServiceProvider)appBuilder.Properties["application.Services"];
                var scopeFactory = provider.GetService<IServiceScopeFactory>();
                var scope = scopeFactory.CreateScope();

                var licenseValidationService = scope.ServiceProvider.GetService<ILicenseValidationService>();
                var licenseData = await licenseValidationService.GetLicenseData();

                // In starter mode the consent is kept so the consent screens still appear on
                // login.
                if (!licenseData.IsStarterMode())
                {
                    // In non-starter mode, DO NOT show starter mode consent screens on log in.
                    var starterModeConsentStore = scope.ServiceProvider.GetService<IStarterModeConsentStore>();
                    await starterModeConsentStore.DeleteConsent();
                }
            }
            catch
            {
                // Issues with delete and license server are not as important as stopping startup.
                // Cleanup will occur later when the app is live.
            }
        }
    }
}
