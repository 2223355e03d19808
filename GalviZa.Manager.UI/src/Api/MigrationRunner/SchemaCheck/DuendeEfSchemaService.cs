/*
 * Picks the EF context whose model is the expected schema: the first Duende context, or the first
 * IdentityServer4 context when there is no Duende one.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner.SchemaCheck;

public class DuendeEfSchemaService : EfSchemaService
{
    protected override DbContext GetTargetDbContext(IDatabaseConnectionDetails dbDetails,
        IProvideMigrationDbContexts dbContextMap)
    {
        var dbContext = dbContextMap
            .GetDbContext(dbDetails.Provider.ToString(), dbDetails.SchemaType, dbDetails.ConnectionString);
        
        var duendeContext = dbContext.GetFirstDuendeDbContext();
        var ids4Context = dbContext.GetFirstIdentityServer4DbContext();

        return duendeContext ?? ids4Context;
    }
}
