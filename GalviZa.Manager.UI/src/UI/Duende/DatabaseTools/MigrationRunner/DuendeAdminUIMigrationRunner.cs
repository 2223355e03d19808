/*
 * Sets up the Duende migration runner. All services go to the base runner, and the constructor's
 * only added step names the migration types whose schema is checked.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.DatabaseTools.SchemaCheck;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.Duende.DatabaseTools.MigrationRunner;

public class DuendeAdminUIMigrationRunner : BaseAdminUIMigrationRunner
{
    public DuendeAdminUIMigrationRunner(ILogger<DuendeAdminUIMigrationRunner> logger, IMigrationHistoryInserter migrationHistoryInserter,
        IProvideMigrationDbContexts migrationManager, IDatabaseMigrator databaseMigrator, ISchemaChecker schemaChecker)
        : base(logger, migrationHistoryInserter, migrationManager, databaseMigrator, schemaChecker)
    {
        // Adds the operational and configuration migration types to the base class's schema-check
        // list; the base runner acts on that list.
        MigrationsToCheckSchema.Add(MigrationType.Operational);
        MigrationsToCheckSchema.Add(MigrationType.Configuration);
    }
}
