/*
 * Maps a DbContext to the name of its initial migration by the context's runtime type name. It
 * covers the configuration, operational and identity contexts for SQL Server, SQLite, MySQL and
 * PostgreSQL.
 */
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.MigrationRunner;

public class DbContextInitialMigrationStaticMap : IDbContextInitialMigrationStaticMap
{
    public string GetInitialMigrationForContext(DbContext dbContext)
    {
        // Matching uses the simple type name, exact and case-sensitive. A subclass with another
        // name, or any other context such as the audit or SAML ones, throws
        // ArgumentOutOfRangeException.
        return dbContext.GetType().Name switch
        {
            "DuendeSqlServerConfigurationDbContext" => "InitialSqlServerConfigurationDbMigration",
            "DuendeSqliteConfigurationDbContext" => "DuendeSqliteConfigurationMigration",
            "DuendeMySqlConfigurationDbContext" => "InitialMySqlConfigurationDbMigration",
            "DuendePostgreSqlConfigurationDbContext" => "InitialPostgreSqlConfigurationDbMigration",
            "DuendeSqlServerOperationalDbContext" => "InitialSqlServerOperationalDbMigration",
            "DuendeSqliteOperationalDbContext" => "DuendeSqliteOperationalMigration",
            "DuendeMySqlOperationalDbContext" => "InitialMySqlOperationalDbMigration",
            "DuendePostgreSqlOperationalDbContext" => "InitialPostgreSqlOperationalDbMigration",
            "SqlServerIdentityDbContext" => "InitialSqlServerIdentityDbMigration",
            "SqliteIdentityDbContext" => "SqliteIdentityMigrations",
            "MySqlIdentityDbContext" => "InitialMySqlIdentityDbMigration",
            "PostgreSqlIdentityDbContext" => "InitialPostgreSqlIdentityDbMigration",
            _ => throw new ArgumentOutOfRangeException(nameof(dbContext), "DbContext not supported for mapping"),
        };
    }
}
