/*
 * Chooses the EF Core context the schema check targets, based on the connection's schema type.
 */
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.UI.Duende;
using Microsoft.Extensions.Options;

namespace GalviZa.Manager.UI.DatabaseTools.SchemaCheck
{
    public class DuendeEfSchemaService : EfSchemaService
    {
        protected override DbContext GetTargetDbContext(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap)
        {
            // Looks up the context mapping for SchemaType, then returns what GetFirstCtx yields
            // from it.
            return dbContextMap.GetDbContext(dbDetails.SchemaType).GetFirstCtx();
        }
    }
}
