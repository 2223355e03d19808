/*
 * Selects the first IdentityServer4 context for the connection details as the EF model against
 * which the live schema is checked.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

public class IdentityServerEfSchemaService : EfSchemaService
{
    protected override DbContext GetTargetDbContext(IDatabaseConnectionDetails dbDetails,
        IProvideMigrationDbContexts dbContextMap)
    {
        var dbContext = dbContextMap
            .GetDbContext(dbDetails.Provider.ToString(), dbDetails.SchemaType, dbDetails.ConnectionString);
        
        return dbContext.GetFirstIdentityServer4DbContext();
    }
}
