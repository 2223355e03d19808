/*
 * Returns a MigrationContextCollection for a schema type, even though the method name is singular.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.Hosting;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

public interface IProvideMigrationDbContexts
{
    MigrationContextCollection GetDbContext(MigrationType schemaType);
}
