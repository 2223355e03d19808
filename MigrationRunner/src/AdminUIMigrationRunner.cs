using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MigrationRunner
{
    /// <summary>
    /// Handles runnning various migrations for the AdminUI.
    /// </summary>
    public class AdminUIMigrationRunner
    {
        private readonly string directory;
        private readonly string dll;
        private readonly IProcessRunner processRunner;

        /// <summary>
        /// Instantiates an instance of <see cref="AdminUIMigrationRunner" />
        /// </summary>
        /// <param name="dll">Location of the MigrationRunner 'dll'. You can use 'dotnet' to run a '.dll', or an executable if <see cref="dll"/> does not end in .dll</param>
        /// <param name="directory">The directory to run the process on.</param>
        public AdminUIMigrationRunner(string dll, string directory) : this(dll, directory, new ProcessRunner())
        {
        }

        /// <summary>
        /// Instantiates an instance of <see cref="AdminUIMigrationRunner" />
        /// </summary>
        /// <param name="dll">Location of an executable containing migrations</param>
        /// <param name="directory">The directory to run the process on</param>
        /// <param name="processRunner">Handles the actual process running.</param>
        public AdminUIMigrationRunner(string dll, string directory, IProcessRunner processRunner)
        {
            // All three are required. Null is rejected here so that no failure surfaces later,
            // when the process starts.
            this.dll = dll ?? throw new ArgumentNullException(nameof(dll));
            this.directory = directory ?? throw new ArgumentNullException(nameof(directory));
            this.processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));
        }
    
        /// <summary>
        /// Runs the Extended Configuration migration.
        /// </summary>
        /// <param name="dbProvider">Database Provider</param>
        /// <param name="connectionString">Connection String</param>
        /// <returns>The applied migrations as an <see cref="MigrationResult"/></returns>
        public async Task<MigrationResult> RunExtendedConfigurationMigration(string dbProvider, string connectionString)
        {
            return await RunMigration("ExtendedConfiguration", dbProvider, connectionString);
        }

        /// <summary>
        /// Runs the IdentityServer configuration and operational migrations.
        /// </summary>
        /// <param name="dbProvider">Database Provider</param>
        /// <param name="connectionString">Connection String</param>
        /// <returns>The applied migrations as an <see cref="MigrationResult"/></returns>
        public async Task<MigrationResult> RunIdentityServerMigrations(string dbProvider, string connectionString)
        {
            var configMigrationResult = await RunMigration("Configuration", dbProvider, connectionString);

            // Operational runs only after Configuration succeeds. On failure the Configuration
            // result is returned unchanged, so the error message names the first failing step.
            return configMigrationResult.Successful 
                ? await RunMigration("Operational", dbProvider, connectionString)
                : configMigrationResult;
        }
        
        /// <summary>
        /// Runs the Audit migration for the diagnostics log.
        /// </summary>
        /// <param name="dbProvider">Database Provider</param>
        /// <param name="connectionString">Connection String</param>
        /// <returns>The applied migrations as an <see cref="MigrationResult"/></returns>
        public async Task<MigrationResult> RunAuditMigration(string dbProvider, string connectionString)
        {
            return await RunMigration("Audit", dbProvider, connectionString);
        }

        /// <summary>
        /// Runs the SAML2 data migration
        /// </summary>
        /// <param name="dbProvider">Database Provider</param>
        /// <param name="connectionString">Connection String</param>
        /// <returns>The applied migrations as an <see cref="MigrationResult" /></returns>
        public async Task<MigrationResult> RunSamlMigration(string dbProvider, string connectionString)
        {
            return await RunMigration("Saml", dbProvider, connectionString);
        }

        /// <summary>
        /// Runs the WS-Fed data migration
        /// </summary>
        /// <param name="dbProvider">Database Provider</param>
        /// <param name="connectionString">Connection String</param>
        /// <returns>The applied migrations as an <see cref="MigrationResult" /></returns>
        public async Task<MigrationResult> RunWsFedMigration(string dbProvider, string connectionString)
        {
            return await RunMigration("WsFed", dbProvider, connectionString);
        }
        
        private async Task<MigrationResult> RunMigration(string type, string dbProvider, string connectionString)
        {
            // The arguments are joined with single spaces and are not quoted otherwise, so only
            // the connection string may contain spaces. The first argument is the dll path, which
            // dotnet runs.
            var args = new[] {
                dll,
                "-migrate",
                type,
                "-dbProvider", dbProvider,
                "-connectionString", QuoteArgument(connectionString)};
            return await ProcessMigration(args);
        }

        /// <summary>
        /// Runs the Users migration
        /// </summary>
        /// <param name="dbProvider">Database Provider</param>
        /// <param name="connectionString">Connection String</param>
        /// <param name="useLegacyPaging">Whether to use the older users paging method compatible with SQLServer 2008</param>
        /// <returns>The applied migrations as an <see cref="MigrationResult"/></returns>
        public async Task<MigrationResult> RunIdentityMigration(string dbProvider, string connectionString, bool useLegacyPaging = false)
        {
            // The flag is passed as True or False, which is how bool.ToString() formats it.
            var args = new[] {
                dll,
                "-migrate",
                "Identity",
                "-dbProvider", dbProvider,
                "-connectionString", QuoteArgument(connectionString),
                "-useLegacyPaging", useLegacyPaging.ToString()};
            return await ProcessMigration(args);
        }

        /// <summary>
        /// Wraps the value in double quotes so a connection string with spaces or semicolons
        /// reaches the tool as one argument. A null value becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Escapes each double quote and doubles any backslashes directly before it, so the
            // command-line parser reads them back literally. For example, a\"b becomes a\\\"b.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled because the closing quote added below would
            // otherwise be escaped by them. For example, C:\ becomes C:\\.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Only MigrationFailedException becomes a failure result. Any other exception from the
        /// runner, such as a failure to start the process, propagates to the caller. The process
        /// output is discarded.
        /// </summary>
        private async Task<MigrationResult> ProcessMigration(string[] args)
        {
            try
            {
                await processRunner.Run(args, directory);
            }
            catch (MigrationFailedException e)
            {
                // The message is whatever the tool wrote to standard error.
                return MigrationResult.Failure(e.Message);
            }
    
            return MigrationResult.Success();
        }
    }
}
