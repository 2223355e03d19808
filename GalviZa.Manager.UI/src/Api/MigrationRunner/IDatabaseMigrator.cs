/*
 * Runs migration for the database behind the given EF Core DbContext.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public interface IDatabaseMigrator
    {
        void RunMigration(DbContext dbContext);
    }
}
