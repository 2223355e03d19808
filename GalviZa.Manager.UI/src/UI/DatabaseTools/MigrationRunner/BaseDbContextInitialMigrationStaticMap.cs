/*
 * Maps a DbContext to the name of its provider-specific initial migration, one entry per supported
 * provider; any other context type throws ArgumentOutOfRangeException.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public class BaseDbContextInitialMigrationStaticMap : IDbContextInitialMigrationStaticMap
    {
        public string GetInitialMigrationForContext(DbContext dbContext)
        {
            // Matches on the runtime type's short name without namespace, so a subclass with a
            // different name is not recognized.
            return dbContext.GetType().Name switch
            {
                "SqlServerIdentityDbContext" => "InitialSqlServerIdentityDbMigration",
                "SqliteIdentityDbContext" => "SqliteIdentityMigrations",
                "MySqlIdentityDbContext" => "InitialMySqlIdentityDbMigration",
                "PostgreSqlIdentityDbContext" => "InitialPostgreSqlIdentityDbMigration",
                _ => throw new ArgumentOutOfRangeException(nameof(dbContext), "DbContext not supported for mapping")
            };
        }
    }
}
