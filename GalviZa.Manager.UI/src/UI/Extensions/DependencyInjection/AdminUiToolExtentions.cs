using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.UI.CLI;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

/// <summary>
/// Extension methods for IServiceCollection and IApplicationBuilder
/// </summary>
public static class AdminUiToolExtentions
{
    /// <summary>
    /// Runs the migrations for this instance
    /// </summary>
    /// <param name="app"></param>
    /// <param name="migrationType">The specific migration to make</param>
    /// <param name="takeControl">Whether this process should not start the application afterwards</param>
    /// <param name="databaseType">The database type to run against</param>
    /// <param name="migrationConnectionString">The connection string to use (if different from <see cref="IAdminUISharedConfiguration.ConnectionString"/>) </param>
    /// <param name="timeout">Number of seconds before a timeout will be raised during migrations.
    /// Select which migration to run specifying this configuration if desired.
    /// If not set, defaults to <see cref="RelationalDatabaseOptions.MigrationsTimeoutInSeconds"/> (generally 60 seconds)</param>
    /// <returns></returns>
    public static void RunMigrations(this WebApplication app,
        MigrationType migrationType,
        bool takeControl = false,
        DatabaseType? databaseType = null,
        int timeout = default,
        string migrationConnectionString = null)
    {
        // MigrationType's default value means no migration was requested, so the call returns
        // without touching configuration or starting the CLI runner.
        if (migrationType == default)
        {
            return;
        }

        // The options are written onto the shared set-configuration before the runner starts, so
        // the runner can read them from there as well as from the argument array.
        var adminUiSetConfiguration = app.Services.GetRequiredService<IAdminUISetConfiguration>();

        var migrationString = migrationType.ToString();
        // The argument array mirrors the command-line form, so the same CLI runner serves both
        // code and command-line callers.
        var args = new[] { "-migrate", migrationString };

        adminUiSetConfiguration.MigrationToRun = migrationString;

        // A null database type leaves any provider already held in configuration unchanged.
        if (databaseType != null)
        {
            var providerType = databaseType.ToString();
            adminUiSetConfiguration.MigrationDbProvider = providerType;

            args.Append("-dbProvider");
            args.Append(providerType);
        }

        // A blank or whitespace connection string leaves the configured connection string in use.
        if (!string.IsNullOrWhiteSpace(migrationConnectionString))
        {
            adminUiSetConfiguration.MigrationConnectionString = migrationConnectionString;

            args.Append("-connectionString");
            args.Append(migrationConnectionString);
        }

        // A timeout of zero is treated as unset, so the configured migrations timeout still
        // applies.
        if (timeout != default)
        {
            adminUiSetConfiguration.TimeOutLengthInSeconds = timeout;

            args.Append("-timeout");
            args.Append(timeout.ToString());
        }

        // The flag is only ever set to true here, never cleared, so a true value already in
        // configuration stays.
        if (takeControl)
        {
            adminUiSetConfiguration.TakeControlOfMigrations = true;
            args.Append("-takeControl");
        }
        
        app.RunMigrations(args);
    }

    /// <summary>
    /// Runs the bootstrapper for this instance
    /// </summary>
    /// <param name="app"></param>
    /// <returns></returns>
    public static async Task RunBootstrapper(this WebApplication app)
    {
        // The configuration services are resolved from a scope created here, and that scope is
        // disposed when the method ends.
        using var scope = app.Services.GetService<IServiceScopeFactory>()
            .CreateScope();
        var configuration = scope.ServiceProvider.GetService<IAdminUIConfiguration>();
        // Validation runs before bootstrap is enabled, so an invalid configuration stops here
        // before any bootstrap step.
        configuration.Validate();

        var adminUiSetConfiguration = scope.ServiceProvider.GetService<IAdminUISetConfiguration>();
        // Bootstrap is turned on explicitly so that the configured check in the next call can run
        // it.
        adminUiSetConfiguration.DisableBootstrap = false;

        await configuration.RunBootstrapperIfConfigured(scope.ServiceProvider);
    }

    /// <summary>
    /// Runs the migrations for this instance (CLI)
    /// </summary>
    /// <param name="app"></param>
    /// <param name="args"></param>
    internal static void RunMigrations(this WebApplication app, string[] args)
    {
        RunMigrations(args, app.Services);
    }

    /// <summary>
    /// Runs the migrations for this instance (CLI)
    /// </summary>
    /// <param name="args"></param>
    /// <param name="serviceProvider"></param>
    private static void RunMigrations(string[] args, IServiceProvider serviceProvider)
    {
        var cliRunner = new CliProcessRunner(args, serviceProvider);
        cliRunner.RunMigrations();
    }

    /// <summary>
    /// Trys to run the migrations for THIS instance
    /// (or any instance that is using the AdminUI package directly)
    ///
    /// Will only run if <see cref="IAdminUIConfiguration.UsingAdminUiPackage"/>
    /// and not <see cref="Migrations.MigrationType.None"/>
    /// </summary>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    internal static void TryRunMigrations(IServiceProvider serviceProvider)
    {
        var configuration = serviceProvider.GetService<IAdminUIConfiguration>();
        var adminUiSetConfiguration = serviceProvider.GetService<IAdminUISetConfiguration>();

        // Migrations run here only when the AdminUI package hosts the app and a migration other
        // than None is configured.
        if (!configuration.UsingAdminUiPackage
            || configuration.MigrationToExecute == MigrationType.None)
        {
            return;
        }

        // In this scenario, the AdminUI package is the host and thus any
        // Configured migration needs to be triggered
        // (Single instance pattern)
        var migrationString = configuration.MigrationToExecute.ToString();
        var args = new[] { "-migrate", migrationString };

        adminUiSetConfiguration.MigrationToRun = migrationString;
        RunMigrations(args, serviceProvider);
    }

    /// <summary>
    /// Verify the databases connectivity
    /// </summary>
    /// <param name="app"></param>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    public static void RunConnectionCheck(this WebApplication app, string connectionString)
    {
        var adminUiSetConfiguration = app.Services.GetRequiredService<IAdminUISetConfiguration>();
        // The connection string is stored both in configuration and in the "-test" argument.
        adminUiSetConfiguration.MigrationConnectionString = connectionString;

        var args = new[] { "-test", connectionString };
        app.RunConnectionCheck(args);
    }

    /// <summary>
    /// Verify the databases connectivity (CLI)
    /// </summary>
    /// <param name="app"></param>
    /// <param name="args"></param>
    internal static void RunConnectionCheck(this WebApplication app, string[] args)
    {
        var cliRunner = new CliProcessRunner(args, app.Services);
        cliRunner.TestDbConnection();
    }

    /// <summary>
    /// Checking database schema
    /// </summary>
    /// <param name="app"></param>
    /// <param name="schemaType"></param>
    /// <param name="databaseType"></param>
    /// <param name="migrationConnectionString"></param>
    public static void RunSchemaCheck(this WebApplication app,
        MigrationType schemaType,
        DatabaseType? databaseType = null,
        string migrationConnectionString = null)
    {
        // As with migrations, the default schema type means no check was requested.
        if (schemaType == default)
        {
            return;
        }

        var adminUiSetConfiguration = app.Services.GetRequiredService<IAdminUISetConfiguration>();

        var migrationString = schemaType.ToString();
        var args = new[] { "-schema", migrationString };

        adminUiSetConfiguration.MigrationToRun = migrationString;

        if (databaseType != null)
        {
            var providerType = databaseType.ToString();
            adminUiSetConfiguration.MigrationDbProvider = providerType;

            args.Append("-dbProvider");
            args.Append(providerType);
        }

        // Unlike RunMigrations, this check uses IsNullOrEmpty, so a whitespace-only string is
        // stored and used.
        if (!string.IsNullOrEmpty(migrationConnectionString))
        {
            adminUiSetConfiguration.MigrationConnectionString = migrationConnectionString;

            args.Append("-connectionString");
            args.Append(migrationConnectionString);
        }

        app.RunSchemaCheck(args);
    }

    /// <summary>
    /// Check the database schema (CLI)
    /// </summary>
    /// <param name="app"></param>
    /// <param name="args"></param>
    internal static void RunSchemaCheck(this WebApplication app, string[] args)
    {
        var cliRunner = new CliProcessRunner(args, app.Services);
        cliRunner.RunSchemaCheck();
    }

    /// <summary>
    /// Runs the LicenseKey offline validation pipeline for this instance
    /// </summary>
    /// <param name="app"></param>
    /// <param name="licenseKey"></param>
    /// <returns></returns>
    public static int RunLicenseKeyValidation(this WebApplication app, string licenseKey = null)
    {
        var adminUiSetConfiguration = app.Services.GetRequiredService<IAdminUISetConfiguration>();

        var args = new[] { "-validatelicense" };

        // Without a key, validation uses the licence key already in configuration.
        if (!string.IsNullOrWhiteSpace(licenseKey))
        {
            adminUiSetConfiguration.LicenseKey = licenseKey;
        }
        
        // The exit code is returned so that a command-line host can pass it back to the shell.
        var exitCode = app.RunLicenseKeyValidation(args);
        return exitCode;
    }

    /// <summary>
    /// Runs the LicenseKey offline validation pipeline for this instance (CLI)
    /// </summary>
    /// <param name="app"></param>
    /// <param name="args"></param>
    internal static int RunLicenseKeyValidation(this WebApplication app, string[] args)
    {
        var cliRunner = new CliProcessRunner(args, app.Services);
        var exitCode = cliRunner.RunLicenseKeyValidation();
        return exitCode;
    }
}
