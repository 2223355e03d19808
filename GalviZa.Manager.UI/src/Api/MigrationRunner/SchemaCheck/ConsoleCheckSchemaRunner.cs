/*
 * Runs a schema check from the command line. It reads the schema type and connection settings from
 * the schema-checker configuration and builds connection details. It then tests that a connection
 * can be made, validates the schema and logs the result. Run calls the virtual helpers in order:
 * InitialiseConnectionDetails, which uses GetDbProvider, and then AttemptConnection, so a subclass
 * can replace any of these steps. A missing schema type or missing connection details leads to
 * help output and an error log. An unparseable schema type throws.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Mappers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public class ConsoleCheckSchemaRunner : ConsoleRunner
    {
        private readonly IProvideMigrationDbContexts dbContextMap;
        private readonly IConnectionStringTester connectionStringTester;
        private readonly ILogger<ConsoleCheckSchemaRunner> logger;
        private readonly ISchemaChecker schemaChecker;
        private readonly ISchemaCheckerConfiguration schemaCheckerConfig;

        public ConsoleCheckSchemaRunner(
            IProvideMigrationDbContexts dbContextMap,
            IConnectionStringTester connectionStringTester, 
            ILogger<ConsoleCheckSchemaRunner> logger,
            ISchemaChecker schemaChecker,
            ISchemaCheckerConfiguration schemaCheckerConfig)
        {
            this.dbContextMap = dbContextMap ?? throw new ArgumentNullException(nameof(dbContextMap));
            this.connectionStringTester = connectionStringTester ?? throw new ArgumentNullException(nameof(connectionStringTester));
            this.schemaChecker = schemaChecker ?? throw new ArgumentNullException(nameof(schemaChecker));
            this.schemaCheckerConfig = schemaCheckerConfig ?? throw new ArgumentNullException(nameof(schemaCheckerConfig));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        /// <inheritdoc/>
        public override async Task Run(IConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
        
            // With no schema type the run stops after the help output and an error log. The
            // configuration argument is only null-checked and otherwise unused.
            if (schemaCheckerConfig.MigrationToRun == null)
            {
                Help("GalviZa.Manager.Api.Resources.schemaCheckHelp.txt");
                logger.LogError("Schema check called with no schema type");
                return;
            }

            var trimmedSchemaType = schemaCheckerConfig.MigrationToRun;
            // Parsing ignores case, so "operational" selects MigrationType.Operational. This
            // exception is thrown outside the try below and reaches the caller.
            if (!Enum.TryParse(trimmedSchemaType, true, out MigrationType schemaType))
                throw new InvalidMigrationException($"Invalid schema type: {trimmedSchemaType}");
            
            // Returns null for ExtendedConfiguration, Saml and WsFed unless a migration connection
            // string is set. It can also throw outside the try, when the chosen connection string
            // is null or no provider is configured.
            var dbDetails = InitialiseConnectionDetails(schemaType);
            
            if (dbDetails == null)
            {
                Help("GalviZa.Manager.Api.Resources.schemaCheckHelp.txt");
                logger.LogError("No databases available to check");
                return;
            }

            try
            {
                // Validation runs only after a connection succeeds. A false result is logged as a
                // connection failure and Run then ends.
                if (AttemptConnection(dbDetails, dbContextMap))
                {
                    logger.LogInformation("Beginning Schema Checker");
                    var newSchemaValidationResult = await schemaChecker.ValidateSchema(dbDetails);
                
                    // A null result or null ErrorMessages skips the per-message logging, but the
                    // result is still serialized below.
                    if(newSchemaValidationResult?.ErrorMessages != null)
                    {
                        foreach (var m in newSchemaValidationResult.ErrorMessages)
                        {
                            logger.LogError(m);
                        }
                    }

                    // Puts the serialized result between fixed start and end markers on one log
                    // line, so it can be picked out of the surrounding output.
                    logger.LogInformation("SchemaCheckerResultStart " +
                                          System.Text.Json.JsonSerializer.Serialize(newSchemaValidationResult) +
                                          " SchemaCheckerResultEnd");
                    
                    return;
                }
                
                logger.LogError("Cannot connect to database");
                
            }
            catch (Exception ex)
            {
                // Any exception from the connection test, validation or logging is logged and not
                // rethrown, so Run completes normally.
                logger.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the context collection for the provider and schema type, then tests the
        /// connection with the context that GetFirstIdentityServer4DbContext returns. Any exception
        /// from either step, including an unsupported provider name, is reported as false.
        /// </summary>
        public virtual bool AttemptConnection(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextsMap)
        {
            try
            {
                var dbContextCollection = dbContextsMap.GetDbContext(dbDetails.Provider.ToString(), dbDetails.SchemaType, dbDetails.ConnectionString);
                connectionStringTester.TestConnectionString(dbContextCollection.GetFirstIdentityServer4DbContext());
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// A non-blank MigrationConnectionString overrides the per-schema strings and accepts every
        /// schema type. Otherwise only Identity, Configuration, Operational, Audit and
        /// DataProtection map to a configured string, and any other type yields null.
        /// </summary>
        public virtual IDatabaseConnectionDetails? InitialiseConnectionDetails(MigrationType schemaType)
        {
            if (!string.IsNullOrWhiteSpace(schemaCheckerConfig.MigrationConnectionString))
            {
                return new DatabaseConnectionDetails(GetDbProvider(), schemaType, schemaCheckerConfig.MigrationConnectionString);
            }

            var identityConnectionString = schemaCheckerConfig.IdentityConnectionString;
            var identityServerConnectionString = schemaCheckerConfig.IdentityServerConnectionString;
            var operationalConnectionString = schemaCheckerConfig.OperationalConnectionString;
            var auditRecordsConnectionString = schemaCheckerConfig.AuditRecordsConnectionString;
            var dataProtectionConnectionString = schemaCheckerConfig.DataProtectionConnectionString;
            var dbProvider = GetDbProvider();

            return schemaType switch
            {
                MigrationType.Identity => new DatabaseConnectionDetails(dbProvider, MigrationType.Identity,
                    identityConnectionString),
                MigrationType.Configuration => new DatabaseConnectionDetails(dbProvider, MigrationType.Configuration,
                    identityServerConnectionString),
                MigrationType.Operational => new DatabaseConnectionDetails(dbProvider, MigrationType.Operational,
                    operationalConnectionString),
                MigrationType.Audit => new DatabaseConnectionDetails(dbProvider, MigrationType.Audit,
                    auditRecordsConnectionString),
                MigrationType.DataProtection => new DatabaseConnectionDetails(dbProvider, MigrationType.DataProtection,
                    dataProtectionConnectionString),
                _ => null
            };
        }

        /// <summary>
        /// MigrationDbProvider wins when it is non-blank, otherwise DbProvider is used. For
        /// example, with MigrationDbProvider blank and DbProvider "SqlServer", the mapper receives
        /// "SqlServer". If both are blank it throws an ArgumentNullException with no parameter
        /// name.
        /// </summary>
        public virtual DatabaseType GetDbProvider()
        {
            if (string.IsNullOrWhiteSpace(schemaCheckerConfig.MigrationDbProvider) &&
                string.IsNullOrWhiteSpace(schemaCheckerConfig.DbProvider))
            {
                throw new ArgumentNullException();
            }

            return DbProviderMapper.MapProviderStringToType(
                string.IsNullOrWhiteSpace(schemaCheckerConfig.MigrationDbProvider)
                    ? schemaCheckerConfig.DbProvider
                    : schemaCheckerConfig.MigrationDbProvider);
        }
    }
}
