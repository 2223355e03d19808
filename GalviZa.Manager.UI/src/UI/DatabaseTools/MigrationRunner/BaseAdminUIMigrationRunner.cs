/*
 * Runs one migration request. For schema types listed in MigrationsToCheckSchema it first compares
 * the live database with the expected schema. Unless that check skips or fails, it optionally
 * records migration history and then applies EF Core migrations for each DbContext the migration
 * manager supplies. Only Identity is listed by default, and the list is protected so a subclass
 * can add types. A valid existing schema is left untouched unless history insertion was requested,
 * and an existing invalid schema ends the run with an exception.
 */
using GalviZa.Manager.Hosting;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.UI.DatabaseTools.SchemaCheck;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.Mappers;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public class BaseAdminUIMigrationRunner : IAdminUIMigrationRunner
    {
        private readonly ILogger<BaseAdminUIMigrationRunner> logger;
        private readonly IMigrationHistoryInserter migrationHistoryInserter;
        private readonly IProvideMigrationDbContexts migrationManager;
        private readonly IDatabaseMigrator databaseMigrator;
        private readonly ISchemaChecker schemaChecker;

        /// <summary>
        /// Types in this list get a schema check before migrating; any other type goes straight to
        /// history insertion and migration.
        /// </summary>
        protected List<MigrationType> MigrationsToCheckSchema = new List<MigrationType>();
        
        public BaseAdminUIMigrationRunner(ILogger<BaseAdminUIMigrationRunner> logger, 
            IMigrationHistoryInserter migrationHistoryInserter, IProvideMigrationDbContexts migrationManager, 
            IDatabaseMigrator databaseMigrator, ISchemaChecker schemaChecker)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.migrationHistoryInserter = migrationHistoryInserter ?? throw new ArgumentNullException(nameof(migrationHistoryInserter));
            this.migrationManager = migrationManager ?? throw new ArgumentNullException(nameof(migrationManager));
            this.databaseMigrator = databaseMigrator ?? throw new ArgumentNullException(nameof(databaseMigrator));
            this.schemaChecker = schemaChecker ?? throw new ArgumentNullException(nameof(schemaChecker));
            MigrationsToCheckSchema.Add(MigrationType.Identity);
        }
        
        public void RunMigration(MigrationConfiguration migration)
        {
            // Fetched before the schema check, so the contexts are built even when the migration
            // is then skipped.
            var dbContexts = migrationManager.GetDbContext(migration.MigrationType);
            if (MigrationsToCheckSchema.Contains(migration.MigrationType))
            {
                var dbProviderType = DbProviderMapper.MapProviderStringToType(migration.DbProvider);
                var schemaInformation = schemaChecker.ValidateSchema(new DatabaseConnectionDetails(dbProviderType, migration.MigrationType, migration.ConnectionCreator));
                // Requesting history insertion bypasses this skip, so a valid schema that predates
                // migration tracking gets its history rows recorded and is then migrated.
                if (schemaInformation.Exists && schemaInformation.IsValid && !migration.InsertMigrationHistory)
                {
                    logger.LogInformation("Database already contains {MigrationType} schema and is valid, skipping migration", migration.MigrationType.ToString());
                    return;
                }
                // An existing but mismatched schema is logged and left alone; migrating over it
                // could fail or alter unexpected tables. An exception tells the caller it failed.
                if (schemaInformation.Exists && !schemaInformation.IsValid)
                {
                    if (schemaInformation.ErrorMessages != null)
                    {
                        foreach (var errorMessage in schemaInformation.ErrorMessages)
                        {
                            logger.LogError(errorMessage);
                        }
                    }
                    throw new InvalidOperationException($"Database contains an invalid {migration.MigrationType} schema");
                }
            }

            InsertHistoryAndRunMigrations(migration, dbContexts);
        }

        /// <summary>
        /// Contexts are processed one at a time; a failure in one stops the loop and leaves earlier
        /// contexts already migrated.
        /// </summary>
        private void InsertHistoryAndRunMigrations(MigrationConfiguration migrationConfiguration, MigrationContextCollection migrationDbContexts)
        {
            foreach (var migrationDbContext in migrationDbContexts.Contexts)
            {
                // History comes first because EF Core's Migrate applies only migrations missing
                // from the history table, so recording them beforehand stops it from re-creating
                // tables that already exist.
                if (migrationConfiguration.InsertMigrationHistory)
                {
                    migrationHistoryInserter.InsertHistory(migrationDbContext, migrationConfiguration.MigrationType, migrationConfiguration.ConnectionCreator);
                    logger.LogInformation("Completed {MigrationType} schema history insertion", migrationConfiguration.MigrationType.ToString());
                }
                databaseMigrator.RunMigration(migrationDbContext);
            }
        }
    }
}
