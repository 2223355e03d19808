/*
 * Runs the command-line modes of the manager: database migrations, schema check, license key check
 * and connection test. Each mode resolves its console runner or validator from a new DI scope. For
 * migrations, schema check and connection test, "-help" among the arguments prints help from an
 * embedded resource instead of running; otherwise the shared configuration is passed to the
 * runner. Failures in those three modes are swallowed and reported only through an exit code of
 * 500, while license validation returns its own code.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces.CLI;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.CLI
{
    public class CliProcessRunner : ICliProcessRunner
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IAdminUIConfiguration configuration;
        private readonly string[] args;

        public CliProcessRunner(string[] args, IServiceProvider serviceProvider)
        {
            ArgumentNullException.ThrowIfNull(args, nameof(args));
            ArgumentNullException.ThrowIfNull(serviceProvider, nameof(serviceProvider));
            this.args = args;
            this.serviceProvider = serviceProvider;
            // Resolved once here, so a missing IAdminUIConfiguration registration fails at
            // construction instead of when a mode runs.
            this.configuration = serviceProvider.GetRequiredService<IAdminUIConfiguration>();
        }

        public void RunMigrations()
        {
            try
            {
                var dbName = configuration.TryGetDbProvider();
                // The provider name is matched to DatabaseType ignoring case; an unknown name
                // throws and ends up as exit code 500.
                if (!Enum.TryParse(dbName, true, out DatabaseType dbType))
                {
                    throw new Exception("Unsupported DbProvider: " + dbName);
                }

                var scope = serviceProvider.CreateScope();
                var migrationsish = scope.ServiceProvider.GetRequiredService<IMigrationConsoleRunner>();

                // Flags are matched anywhere in args, ignoring case.
                if (args.Contains("-help", StringComparer.OrdinalIgnoreCase))
                {
                    migrationsish.Help("GalviZa.Manager.UI.Resources.migrateHelp.txt");
                    return;
                }

                if (args.Contains("-takeControl", StringComparer.OrdinalIgnoreCase))
                {
                    // The take-control flag is set before Run so the migration run sees it; it is
                    // resolved from the root provider, not the new scope.
                    var setableConfiguration = serviceProvider.GetRequiredService<IAdminUISetConfiguration>();
                    setableConfiguration.TakeControlOfMigrations = true;
                }

                migrationsish.Run(configuration);
            }
            catch (Exception)
            {
                Environment.ExitCode = 500;
            }
        }

        /// <summary>
        /// Same help-or-run flow as migrations, but with no database provider check.
        /// </summary>
        public void RunSchemaCheck()
        {
            try
            {
                var scope = serviceProvider.CreateScope();
                var runner = scope.ServiceProvider.GetRequiredService<ICheckSchemaConsoleRunner>();

                if (args.Contains("-help", StringComparer.OrdinalIgnoreCase))
                {
                    runner.Help("GalviZa.Manager.UI.Resources.schemaCheckHelp.txt");
                    return;
                }

                runner.Run(configuration);
            }
            catch (Exception)
            {
                Environment.ExitCode = 500;
            }
        }

        /// <summary>
        /// Returns 0 for a valid key and 255 for InvalidLicenseException. Any other exception
        /// propagates to the caller, including one from resolving the validator outside the try.
        /// </summary>
        public int RunLicenseKeyValidation()
        {
            var scope = serviceProvider.CreateScope();
            var licenseValidator = scope.ServiceProvider.GetRequiredService<IAdminUILicenseValidator>();

            try
            {
                licenseValidator.VerifyLicenseKey(configuration.LicenseKey);
                Console.WriteLine("Successfully validated license key");
                return 0;
            }
            catch (GalviZa.Manager.BusinessLogic.License.InvalidLicenseException invalidLicense)
            {
                Console.WriteLine(invalidLicense.Message, invalidLicense.HelpLink);
                return 255;
            }
        }

        public void TestDbConnection()
        {
            try
            {
                var scope = serviceProvider.CreateScope();
                var runner = scope.ServiceProvider.GetRequiredService<IConsoleTestConnectionRunner>();
                if (args.Contains("-help", StringComparer.OrdinalIgnoreCase))
                {
                    runner.Help("GalviZa.Manager.UI.Resources.testConnectionStringHelp.txt");
                    return;
                }

                runner.Run(configuration);
            }
            catch (Exception)
            {
                Environment.ExitCode = 500;
            }
        }
    }
}
