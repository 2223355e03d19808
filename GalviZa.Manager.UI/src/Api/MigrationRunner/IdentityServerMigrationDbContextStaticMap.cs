/*
 * Fills the inherited Collection with the migration DbContexts for one schema type, with one
 * override for each of SQLite, SQL Server, MySQL and PostgreSQL. All four follow the same pattern.
 * Each of the eight handled MigrationType values adds a context built from the caller's connection
 * string, Saml adds two, and any other value throws. Every context is wrapped in a
 * MigrationContext whose second argument is false. The Configuration, Operational and Identity
 * contexts created here all have type names that DbContextInitialMigrationStaticMap lists, while
 * the other types do not.
 */
using System;
using GalviZa.Identity;
using GalviZa.Manager.Api.Hosting;
using Cydetra.Saml.EntityFramework;
using Cydetra.WsFederation.EntityFramework;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class IdentityServerMigrationDbContextStaticMap : MigrationManagerBase
    {
        /// <summary>
        /// Each SQLite context is constructed from the connection string exactly as given, with no
        /// rewriting for the schema type.
        /// </summary>
        protected override void PopulateSqliteDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    // Configuration and Operational use the IdentityServer-named SQLite contexts,
                    // which DbContextInitialMigrationStaticMap maps to names distinct from the
                    // Duende SQLite ones.
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerSqliteConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerSqliteExtendedConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerSqliteOperationalDbContext(connectionString), false));
                    break;
                case MigrationType.Identity:
                    // SqliteIdentityDbContext is the type DbContextInitialMigrationStaticMap maps
                    // to its SQLite identity migration name.
                    Collection.Contexts.Add(new MigrationContext(new SqliteIdentityDbContext(connectionString), false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new SqliteAuditDbContext(connectionString), false));
                    break;
                // Saml is the only case adding two contexts, configuration then artifact, so a
                // caller migrating the collection processes them in that order.
                case MigrationType.Saml:
                    Collection.Contexts.Add(new MigrationContext(new SqliteSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(new SqliteSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new MigrationContext(new SqliteWsFederationConfigurationDbContext(connectionString), false));
                    break;
                // The data protection context comes from GalviZa.Shared and is written with its
                // full namespace.
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(new GalviZa.Shared.SqliteDataProtectionKeyDbContext(connectionString), false));
                    break;
                // The exception carries no parameter name or message, and since no Add ran, this
                // call leaves Collection unchanged.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// SQL Server counterpart of the SQLite method, with the same eight cases in the same order
        /// and the same Saml pair.
        /// </summary>
        protected override void PopulateSqlServerDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    // These IdentityServer-named SQL Server contexts share their initial migration
                    // name with the Duende ones in DbContextInitialMigrationStaticMap.
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerSqlServerConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerSqlServerExtendedConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerSqlServerOperationalDbContext(connectionString), false));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MigrationContext(new SqlServerIdentityDbContext(connectionString), false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new SqlServerAuditDbContext(connectionString), false));
                    break;
                case MigrationType.Saml:
                    // Configuration entry before artifact entry, as for the other providers.
                    Collection.Contexts.Add(new MigrationContext(new SqlServerSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(new SqlServerSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new MigrationContext(new SqlServerWsFederationConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(new GalviZa.Shared.SqlServerDataProtectionKeyDbContext(connectionString), false));
                    break;
                // Unlisted schema types throw here too, before anything is added.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// MySQL counterpart; each case mirrors the SQLite and SQL Server methods type for type.
        /// </summary>
        protected override void PopulateMySqlDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerMySqlConfigurationDbContext(connectionString), false));
                    break;
                // ExtendedConfiguration contexts are not listed in
                // DbContextInitialMigrationStaticMap, so passing one there throws.
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerMySqlExtendedConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerMySqlOperationalDbContext(connectionString), false));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MigrationContext(new MySqlIdentityDbContext(connectionString), false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new MySqlAuditDbContext(connectionString), false));
                    break;
                case MigrationType.Saml:
                    Collection.Contexts.Add(new MigrationContext(new MySqlSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(new MySqlSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new MigrationContext(new MySqlWsFederationConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(new GalviZa.Shared.MySqlDataProtectionKeyDbContext(connectionString), false));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// PostgreSQL counterpart, again with the same eight cases and the same Saml pair.
        /// </summary>
        protected override void PopulatePostgreSqlDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerPostgreSqlConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerPostgreSqlExtendedConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(new IdentityServerPostgreSqlOperationalDbContext(connectionString), false));
                    break;
                case MigrationType.Identity:
                    // Identity, Configuration and Operational are the only cases here whose
                    // contexts DbContextInitialMigrationStaticMap can resolve.
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlIdentityDbContext(connectionString), false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlAuditDbContext(connectionString), false));
                    break;
                case MigrationType.Saml:
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlWsFederationConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(new GalviZa.Shared.PostgreSqlDataProtectionKeyDbContext(connectionString), false));
                    break;
                // Any other MigrationType throws, as in the other three methods.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
