/*
 * Applies one configured migration. It fetches the DbContexts for the migration type from the
 * context provider. For the Duende, IdentityServer11 and IdentityServer9 types, it first asks the
 * schema checker whether that schema already exists and is valid. A valid existing schema is
 * skipped unless history insertion was requested, and an existing invalid one stops the run with
 * an exception. Every other case goes on to InsertHistoryAndRunMigrations, which walks the
 * contexts in collection order.
 */
using GalviZa.Manager.Hosting;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.MigrationRunner.SchemaCheck;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.MigrationRunner;

public class AdminUIMigrationRunner : IAdminUIMigrationRunner
{
    private readonly ILogger<AdminUIMigrationRunner> logger;
    private readonly IMigrationHistoryInserter migrationHistoryInserter;
    private readonly IProvideMigrationDbContexts migrationManager;
    private readonly IDatabaseMigrator databaseMigrator;
    private readonly ISchemaChecker schemaChecker;

    public AdminUIMigrationRunner(ILogger<AdminUIMigrationRunner> logger, IMigrationHistoryInserter migrationHistoryInserter, IProvideMigrationDbContexts migrationManager, IDatabaseMigrator databaseMigrator, ISchemaChecker schemaChecker)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.migrationHistoryInserter =
            migrationHistoryInserter ?? throw new ArgumentNullException(nameof(migrationHistoryInserter));
        this.migrationManager = migrationManager ?? throw new ArgumentNullException(nameof(migrationManager));
        this.databaseMigrator = databaseMigrator ?? throw new ArgumentNullException(nameof(databaseMigrator));
        this.schemaChecker = schemaChecker ?? throw new ArgumentNullException(nameof(schemaChecker));
    }

    public void RunMigration(MigrationConfiguration migration)
    {
        // The contexts are resolved before validation, so they are built even when the migration
        // is then skipped or rejected.
        var migrationToRun = migrationManager.GetDbContext(migration.MigrationType);
        if (migration.MigrationType is MigrationType.Duende or MigrationType.IdentityServer11 or MigrationType.IdentityServer9)
        {
            var schemaValidationResult = schemaChecker.ValidateSchema(new DatabaseConnectionDetails(DbProviderMapper.MapProviderStringToType(migration.DbProvider), migration.MigrationType, migration.ConnectionCreator));
            // With InsertMigrationHistory true, a valid schema is not skipped and falls through to
            // history insertion and migration; a schema that does not exist is migrated either
            // way.
            if (schemaValidationResult.Exists && schemaValidationResult.IsValid && !migration.InsertMigrationHistory)
            {
                logger.LogInformation("Database already contains {MigrationType} schema and is valid, skipping migration", migration.MigrationType.ToString());
                return;
            }

            // An existing but invalid schema is never migrated; errors are logged and an exception
            // is thrown so the caller sees the failure.
            if (schemaValidationResult is { Exists: true, IsValid: false })
            {
                // ErrorMessages may be null, in which case the exception is thrown with nothing
                // logged.
                if (schemaValidationResult.ErrorMessages != null)
                {
                    foreach (var errorMessage in schemaValidationResult.ErrorMessages)
                    {
                        logger.LogError(errorMessage);
                    }
                }
                throw new InvalidOperationException($"Database contains an invalid {migration.MigrationType} schema");
            }
        }

        InsertHistoryAndRunMigrations(migration, migrationToRun);
    }

    /// <summary>
    /// Each context has its history inserted before it is migrated, one context at a time. A throw
    /// from either call ends the loop and leaves earlier contexts already migrated.
    /// </summary>
    private void InsertHistoryAndRunMigrations(MigrationConfiguration migrationConfiguration, MigrationContextCollection migrationDbContexts)
    {
        foreach (var migrationContext in migrationDbContexts.Contexts)
        {
            if (migrationConfiguration.InsertMigrationHistory)
            {
                migrationHistoryInserter.InsertHistory(migrationContext, migrationConfiguration.MigrationType, migrationConfiguration.ConnectionCreator);

                logger.LogInformation("Completed {MigrationType} schema history insertion", migrationConfiguration.MigrationType.ToString());
            }

            databaseMigrator.RunMigration(migrationContext);
        }
    }
}
