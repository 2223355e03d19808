/*
 * Chooses the schema-check target by asking the map for the DbContext of the connection's schema
 * type and then taking its first IdentityServer4 context.
 */
namespace GalviZa.Manager.MigrationRunner.SchemaCheck
{
    using Microsoft.EntityFrameworkCore;

    public class IdentityServerEfSchemaService : EfSchemaService
    {
        protected override DbContext GetTargetDbContext(IDatabaseConnectionDetails dbDetails, IProvideMigrationDbContexts dbContextMap)
        {
            return dbContextMap.GetDbContext(dbDetails.SchemaType).GetFirstIdentityServer4DbContext();
        }
    }
}
