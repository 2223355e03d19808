/*
 * Maps an Entity Framework DbContext to the name of its initial migration.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

public interface IDbContextInitialMigrationStaticMap
{
    string GetInitialMigrationForContext(DbContext dbContext);
}
