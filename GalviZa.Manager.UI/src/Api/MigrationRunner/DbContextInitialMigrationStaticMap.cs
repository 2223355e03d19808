/*
 * Returns the name of the first migration for a migration DbContext, keyed on its simple runtime
 * type name. SQL Server, MySQL and PostgreSQL share one name between their IdentityServer and
 * Duende contexts, while SQLite has a separate name for each. Only Configuration, Operational and
 * Identity contexts are listed, and anything else throws ArgumentOutOfRangeException.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class DbContextInitialMigrationStaticMap : IDbContextInitialMigrationStaticMap
    {
        public string GetInitialMigrationForContext(DbContext dbContext)
        {
            // GetType().Name is the runtime type without its namespace, so a subclass is matched
            // by its own name and a same-named class in another namespace maps the same way.
            switch (dbContext.GetType().Name)
            {
                case "IdentityServerSqlServerConfigurationDbContext":
                case "DuendeSqlServerConfigurationDbContext":
                    return "InitialSqlServerConfigurationDbMigration";
                // SQLite is the one provider where IdentityServer and Duende contexts get
                // different migration names.
                case "IdentityServerSqliteConfigurationDbContext":
                    return "IdentityServerSqliteConfigurationDbMigrations";
                case "DuendeSqliteConfigurationDbContext":
                    return "DuendeSqliteConfigurationMigrations";
                case "IdentityServerMySqlConfigurationDbContext":
                case "DuendeMySqlConfigurationDbContext":
                    return "InitialMySqlConfigurationDbMigration";
                case "IdentityServerPostgreSqlConfigurationDbContext":
                case "DuendePostgreSqlConfigurationDbContext":
                    return "InitialPostgreSqlConfigurationDbMigration";
                case "IdentityServerSqlServerOperationalDbContext":
                case "DuendeSqlServerOperationalDbContext":
                    return "InitialSqlServerOperationalDbMigration";
                case "IdentityServerSqliteOperationalDbContext":
                    return "IdentityServerSqliteOperationalDbMigrations";
                case "DuendeSqliteOperationalDbContext":
                    return "DuendeSqliteOperationalDbMigrations";
                case "IdentityServerMySqlOperationalDbContext":
                case "DuendeMySqlOperationalDbContext":
                    return "InitialMySqlOperationalDbMigration";
                case "IdentityServerPostgreSqlOperationalDbContext":
                case "DuendePostgreSqlOperationalDbContext":
                    return "InitialPostgreSqlperationalDbMigration";
                case "SqlServerIdentityDbContext":
                    return "InitialSqlServerIdentityDbMigration";
                case "SqliteIdentityDbContext":
                    return "SqliteIdentityMigrations";
                case "MySqlIdentityDbContext":
                    return "InitialMySqlIdentityDbMigration";
                case "PostgreSqlIdentityDbContext":
                    return "InitialPostgreSqlIdentityDbMigration";
                // Audit, Saml, WsFed, DataProtection and extended configuration contexts created
                // by the migration maps are not listed and end up here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dbContext),"DbContext not supported for mapping");
            }
        }
    }
}
