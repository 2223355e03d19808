/*
 * Derives the schema EF Core expects for a database, using the supplied provider to obtain its
 * DbContexts.
 */
using GalviZa.Manager.Api.Hosting;
using System.Collections.Generic;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck
{
    public interface IEfSchemaService
    {
        IEnumerable<TableSchemaInformation> GenerateSchema(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap);

        /// <summary>
        /// Resolves the initial migration name through the static map, with contexts drawn from
        /// dbContextMap.
        /// </summary>
        string GetInitialMigrationForContext(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap, IDbContextInitialMigrationStaticMap initialMigrationMap);
    }
}
