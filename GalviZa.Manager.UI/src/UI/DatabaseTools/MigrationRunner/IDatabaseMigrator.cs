/*
 * Takes an Entity Framework DbContext to run a migration against.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner;

public interface IDatabaseMigrator
{
    void RunMigration(DbContext dbContext);
}
