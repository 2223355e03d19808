/*
 * Looks up the name of the initial migration for a given DbContext.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner;

public interface IDbContextInitialMigrationStaticMap
{
    string GetInitialMigrationForContext(DbContext dbContext);
}
