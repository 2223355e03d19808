/*
 * Applies Entity Framework schema migrations for one MigrationConfiguration. RunMigration first
 * builds the DbContexts for the provider, migration type and connection string. For Identity,
 * Configuration and Operational types only, it asks the schema checker whether the schema exists
 * and is valid, and then stops early, throws or carries on. InsertHistoryAndRunMigrations then
 * migrates the contexts in collection order, optionally inserting migration history before each
 * one. A SQLite shortcut instead migrates a single Duende context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using GalviZa.Manager.Api.Hosting;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class AdminUIMigrationRunner : IAdminUIMigrationRunner
    {
        private readonly ILogger<AdminUIMigrationRunner> logger;
        private readonly IMigrationHistoryInserter migrationHistoryInserter;
        /// <summary>
        /// Builds the MigrationContextCollection for a provider, migration type and connection
        /// string; RunMigration passes that collection on unchanged.
        /// </summary>
        private readonly IProvideMigrationDbContexts migrationManager;
        private readonly IDatabaseMigrator databaseMigrator;
        private readonly ISchemaChecker schemaChecker;


        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction instead of failing later during a migration.
        /// </summary>
        public AdminUIMigrationRunner(ILogger<AdminUIMigrationRunner> logger,
            IMigrationHistoryInserter migrationHistoryInserter,
            IProvideMigrationDbContexts migrationManager,
            IDatabaseMigrator databaseMigrator,
            ISchemaChecker schemaChecker)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.migrationHistoryInserter = migrationHistoryInserter ?? throw new ArgumentNullException(nameof(migrationHistoryInserter));
            this.migrationManager = migrationManager ?? throw new ArgumentNullException(nameof(migrationManager));
            this.databaseMigrator = databaseMigrator ?? throw new ArgumentNullException(nameof(databaseMigrator));
            this.schemaChecker = schemaChecker ?? throw new ArgumentNullException(nameof(schemaChecker));
        }

        public async Task RunMigration(MigrationConfiguration migration)
        {
            var migrationDbContexts = migrationManager.GetDbContext(migration.DbProvider, migration.MigrationType, migration.ConnectionString);

            // Any other type, for example Audit or Saml, bypasses validation and goes straight to
            // InsertHistoryAndRunMigrations.
            if ((migration.MigrationType == MigrationType.Identity) ||
                (migration.MigrationType == MigrationType.Configuration) ||
                (migration.MigrationType == MigrationType.Operational))
            {
                // The provider string is converted to its enum through DbProviderMapper here,
                // while InsertHistoryAndRunMigrations parses the same string with Enum.Parse.
                var connectionDetails = new DatabaseConnectionDetails(
                    DbProviderMapper.MapProviderStringToType(migration.DbProvider),
                    migration.MigrationType,
                    migration.ConnectionString);

                var result = await schemaChecker.ValidateSchema(connectionDetails);

                // Skipping needs all three conditions. With Exists and IsValid true but
                // InsertMigrationHistory set, the run continues so history can be written before
                // migrating. With Exists false, the contexts are migrated to create the schema.
                if (result.Exists && result.IsValid && !migration.InsertMigrationHistory)
                {
                    logger.LogInformation($"Database already contains {migration.MigrationType} schema and is valid, skipping migration");
                    return;
                }

                // An existing but invalid schema is never migrated: errors are logged and an
                // exception is thrown, so callers see the failure.
                if (result.Exists && !result.IsValid)
                {
                    // ErrorMessages may be null, so messages are logged only when a list was
                    // supplied; the exception is thrown either way.
                    if (result.ErrorMessages != null)
                    {
                        foreach (var errorMessage in result.ErrorMessages)
                        {
                            logger.LogError(errorMessage);
                        }
                    }

                    throw new InvalidOperationException($"Database contains an invalid {migration.MigrationType} schema");
                }
            }

            await InsertHistoryAndRunMigrations(migration, migrationDbContexts);
        }

        /// <summary>
        /// Migrates the contexts once RunMigration's checks pass; no exception is caught here, so a
        /// failure in history insertion or migration reaches the caller.
        /// </summary>
        async Task InsertHistoryAndRunMigrations(MigrationConfiguration migrationConfiguration,
            MigrationContextCollection migrationDbContexts)
        {
            // SQLlite and Duende seems to have an issue with replaying migrations that have already been applied
            // this is likely due to the migration history records not being 100% consistent with the migrations
            // this is now only applied for this specific scenario, and is handled different as you do not append
            //  migration records to an existing database the way you do with EF Core migrations, it just gets
            //  replace the file entirely
            var provider = Enum.Parse<DatabaseType>(migrationConfiguration.DbProvider);
            // Enum.Parse above throws ArgumentException when DbProvider is not a DatabaseType
            // member name. Only Sqlite with a Configuration or Operational run looks for Duende
            // contexts.
            if(provider == DatabaseType.Sqlite && (migrationConfiguration.MigrationType == MigrationType.Configuration 
                                                || migrationConfiguration.MigrationType == MigrationType.Operational))
            {
                if(migrationDbContexts.Contexts.Any(context => context.IsDuende))
                {
                    // Only the first Duende context is migrated before returning, so history
                    // insertion and every other context are skipped, even when
                    // InsertMigrationHistory is true.
                    databaseMigrator.RunMigration(migrationDbContexts.Contexts.FirstOrDefault(context => context.IsDuende).DbContext);
                    return;
                }
            }

            // Each context's history is inserted just before that context is migrated. For a Saml
            // collection of two contexts the order is history 1, migrate 1, history 2, migrate 2.
            foreach (var migrationContext in migrationDbContexts.Contexts)
            {
                if (migrationConfiguration.InsertMigrationHistory)
                {
                    await migrationHistoryInserter.InsertHistory(
                        migrationContext.DbContext, 
                        migrationConfiguration.DbProvider, 
                        migrationConfiguration.MigrationType,
                        migrationConfiguration.ConnectionString);

                    logger.LogInformation($"Completed {migrationConfiguration.MigrationType} schema history insertion");
                }

                databaseMigrator.RunMigration(migrationContext.DbContext);
            }
        }
    }
}
