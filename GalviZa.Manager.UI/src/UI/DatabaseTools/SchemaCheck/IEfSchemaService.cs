/*
 * Builds table schema information from connection details and a provider of migration DbContexts.
 * It also looks up an initial migration name, which needs those two inputs plus the static
 * initial-migration map.
 */
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using System.Collections.Generic;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck;

public interface IEfSchemaService
{
    IEnumerable<TableSchemaInformation> GenerateSchema(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap);
    string GetInitialMigrationForContext(
        IDatabaseConnectionDetails dbDetails,
        IProvideMigrationDbContexts dbContextMap,
        IDbContextInitialMigrationStaticMap initialMigrationMap);
}
