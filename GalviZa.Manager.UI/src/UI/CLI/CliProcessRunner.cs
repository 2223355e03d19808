/*
 * Runs command-line maintenance tasks: license key validation, database migrations, a schema check
 * and a database connection test. The constructor reads the configuration and the migration help
 * path once. Each task then creates its own DI scope and resolves its runner from it. A "-help"
 * argument (any letter case) makes a runner print help instead of running. Results go back to the
 * shell as exit codes: license validation returns 0 or 255, while the other tasks set
 * Environment.ExitCode to 500 when any exception escapes.
 */
using System;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.License;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.Extensions.DependencyInjection;
using System.Resources;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.CLI;

public class CliProcessRunner : ICliProcessRunner
{
    private readonly IServiceProvider serviceProvider;
    private readonly IAdminUIConfiguration configuration;
    private readonly string[] args;
    /// <summary>
    /// Only RunMigrations uses this path for help; the schema check and connection test pass fixed
    /// embedded resource names instead.
    /// </summary>
    protected string helperFilePath;
    public CliProcessRunner(string[] args, IServiceProvider serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(args, nameof(args));
        ArgumentNullException.ThrowIfNull(serviceProvider, nameof(serviceProvider));
        this.args = args;
        this.serviceProvider = serviceProvider;

        // Resolved from the root provider, not a scope, and shared by every task run through this
        // instance.
        configuration = serviceProvider.GetRequiredService<IAdminUIConfiguration>();
        helperFilePath = serviceProvider.GetRequiredService<ICliHelperPath>().Path;
    }

    public int RunLicenseKeyValidation()
    {
        // The validator comes from a fresh scope, so scoped dependencies it needs are created for
        // this call only.
        var scope = serviceProvider.CreateScope();
        var validator = scope.ServiceProvider.GetRequiredService<IAdminUiLicenseValidator>();

        try
        {
            validator.VerifyLicenseKey(configuration.LicenseKey);
            Console.WriteLine("Successfully validated license key");
            return 0;
        }
        catch (InvalidLicenseException exp)
        {
            Console.WriteLine(exp.Message, exp.HelpLink);
            // 255 is returned to the caller rather than set on Environment.ExitCode, unlike the
            // other tasks.
            return 255;
        }
    }

    public void RunMigrations()
    {
        try
        {
            var dbProvider = configuration.TryGetDbProvider();
            // The provider name is only checked against DatabaseType, ignoring case; for example
            // "sqlserver" passes. An unknown name is thrown and lands in the catch below, giving
            // exit code 500.
            if (!Enum.TryParse<DatabaseType>(dbProvider, true, out var dbType))
            {
                throw new Exception("Unsupported DbProvider: " + dbProvider);
            }

            var scope = serviceProvider.CreateScope();
            var consoleRunner = scope.ServiceProvider.GetRequiredService<IMigrationConsoleRunner>();

            // Help is checked before "-takeControl", so passing both only prints help and changes
            // no setting.
            if (args.Contains("-help", StringComparer.OrdinalIgnoreCase))
            {
                consoleRunner.Help(helperFilePath);
                return;
            }

            if (args.Contains("-takeControl", StringComparer.OrdinalIgnoreCase))
            {
                // The flag is set on the root-resolved settings service before Run is called, so
                // the runner can see it during this run.
                serviceProvider.GetRequiredService<IAdminUISetConfiguration>().TakeControlOfMigrations = true;
            }

            consoleRunner.Run(configuration);
        }
        catch (Exception e)
        {
            // Standard error is where the installer's migration runner reads a failure.
            Console.Error.WriteLine(e.Message);
            // The message goes to standard error and the process exit code becomes 500; nothing is
            // rethrown.
            Environment.ExitCode = 500;
        }
    }

    /// <summary>
    /// Unlike migrations, a failure here writes no message and only sets the exit code.
    /// </summary>
    public void RunSchemaCheck()
    {
        try
        {
            var scope = serviceProvider.CreateScope();
            var consoleRunner = scope.ServiceProvider.GetRequiredService<ICheckSchemaConsoleRunner>();

            if (args.Contains("-help", StringComparer.OrdinalIgnoreCase))
            {
                // The help text is named as an embedded resource path rather than a file path.
                consoleRunner.Help("GalviZa.Manager.UI.Resources.schemaCheckHelp.txt");
                return;
            }

            consoleRunner.Run(configuration);
        }
        catch (Exception)
        {
            Environment.ExitCode = 500;
        }
    }

    /// <summary>
    /// Same shape as the schema check: help short-circuits the run, and any exception becomes exit
    /// code 500 with no output.
    /// </summary>
    public void TestDbConnection()
    {
        try
        {
            var scope = serviceProvider.CreateScope();
            var consoleRunner = scope.ServiceProvider.GetRequiredService<IConsoleTestConnectionRunner>();

            if (args.Contains("-help", StringComparer.OrdinalIgnoreCase))
            {
                consoleRunner.Help("GalviZa.Manager.UI.Resources.testConnectionStringHelp.txt");
                return;
            }

            consoleRunner.Run(configuration);
        }
        catch (Exception)
        {
            Environment.ExitCode = 500;
        }
    }
}
