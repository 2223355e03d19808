/*
 * Maps a database provider and schema type to the database contexts that migrations run against.
 * Each context is added to the collection that MigrationManagerBase.GetDbContext creates fresh for
 * every call. The four Populate methods, one per provider, mirror each other case for case.
 * Configuration, ExtendedConfiguration and Operational add an IdentityServer-named context flagged
 * false, then a Duende-named one flagged true. Saml adds two contexts, both flagged false, and
 * Identity, Audit, WsFed and DataProtection each add one context flagged false. Every context
 * receives the same connection string, so all contexts for one schema type target the same
 * database.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Manager.Api.Hosting;
using GalviZa.Manager.Api.MigrationRunner.SchemaCheck;
using GalviZa.Shared;
using Microsoft.EntityFrameworkCore;
using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework;
using Cydetra.WsFederation.EntityFramework;
using Cydetra.WsFederation.EntityFramework.Configuration;

namespace GalviZa.Manager.Api.MigrationRunner
{
    /// <summary>
    /// Builds only the provider-specific contexts. Choosing the provider from its name and
    /// resetting Collection stay in GetDbContext, so these methods should be reached only through
    /// it, because they append to whatever Collection currently holds.
    /// </summary>
    public class DuendeMigrationDbContextStaticMap : MigrationManagerBase
    {
        /// <summary>
        /// Reached for the provider name "Sqlite" in any casing. For example, Configuration adds
        /// IdentityServerSqliteConfigurationDbContext and then DuendeSqliteConfigurationDbContext,
        /// leaving two entries in that order.
        /// </summary>
        protected override void PopulateSqliteDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    // The IdentityServer-named context goes in first with the flag false, and the
                    // Duende-named one second with true. The same pairing and order repeat for
                    // ExtendedConfiguration and Operational under every provider, so a change to
                    // one pair should be mirrored in the others.
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqliteConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeSqliteConfigurationDbContext(connectionString), true));
                    break;
                // Uses the same two-context pattern as Configuration, built from the extended
                // configuration context types.
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqliteExtendedConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeSqliteExtendedConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqliteOperationalDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeSqliteOperationalDbContext(connectionString), true));
                    break;
                // Identity, Audit, WsFed and DataProtection each add a single context, so the
                // collection for these schema types holds exactly one entry.
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MigrationContext(new SqliteIdentityDbContext(connectionString), false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new SqliteAuditDbContext(connectionString), false));
                    break;
                // Saml is the only schema type that adds two contexts both flagged false: a
                // configuration context followed by an artifact context.
                case MigrationType.Saml:
                    Collection.Contexts.Add(
                        new MigrationContext(new SqliteSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(
                        new MigrationContext(new SqliteSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(
                        new MigrationContext(new SqliteWsFederationConfigurationDbContext(connectionString), false));
                    break;
                // DataProtection adds only the data protection key context, built from the
                // connection string exactly as passed in.
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqliteDataProtectionKeyDbContext(connectionString), false));
                    break;
                // Reached for any MigrationType value outside the eight handled cases, such as a
                // cast integer. The exception has no parameter name or message, and Collection
                // stays empty because nothing is added before the switch.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reached for the provider name "SqlServer". Its cases match the Sqlite method one for one
        /// and differ only in the SqlServer-prefixed context types.
        /// </summary>
        protected override void PopulateSqlServerDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqlServerConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeSqlServerConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqlServerExtendedConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeSqlServerExtendedConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqlServerOperationalDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeSqlServerOperationalDbContext(connectionString), true));
                    break;
                // Adds the single SqlServerIdentityDbContext. Adding a second context here would
                // make SQL Server differ from the other three providers, which each add one
                // Identity context.
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MigrationContext(new SqlServerIdentityDbContext(connectionString),
                        false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new SqlServerAuditDbContext(connectionString), false));
                    break;
                case MigrationType.Saml:
                    Collection.Contexts.Add(
                        new MigrationContext(new SqlServerSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(
                        new MigrationContext(new SqlServerSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(
                        new MigrationContext(new SqlServerWsFederationConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqlServerDataProtectionKeyDbContext(connectionString), false));
                    break;
                // As with the other providers, an unhandled schema type throws and the freshly
                // reset collection stays empty.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reached for the provider name "MySql", with MySql-prefixed types in the same cases and
        /// order.
        /// </summary>
        protected override void PopulateMySqlDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerMySqlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeMySqlConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerMySqlExtendedConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeMySqlExtendedConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerMySqlOperationalDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendeMySqlOperationalDbContext(connectionString), true));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MigrationContext(new MySqlIdentityDbContext(connectionString), false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new MySqlAuditDbContext(connectionString), false));
                    break;
                // Adds MySqlSamlConfigurationDbContext and then MySqlSamlArtifactDbContext, both
                // flagged false, matching the Saml case of the other providers.
                case MigrationType.Saml:
                    Collection.Contexts.Add(
                        new MigrationContext(new MySqlSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(
                        new MigrationContext(new MySqlSamlArtifactDbContext(connectionString), false));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(
                        new MigrationContext(new MySqlWsFederationConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new MySqlDataProtectionKeyDbContext(connectionString), false));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reached for the provider name "PostgreSql". For example, GetDbContext("postgresql",
        /// MigrationType.Operational, cs) resets Collection and reaches this method. It returns
        /// IdentityServerPostgreSqlOperationalDbContext (false) followed by
        /// DuendePostgreSqlOperationalDbContext (true), both built from cs.
        /// </summary>
        protected override void PopulatePostgreSqlDbContext(MigrationType schemaType, string connectionString)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerPostgreSqlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendePostgreSqlConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerPostgreSqlExtendedConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendePostgreSqlExtendedConfigurationDbContext(connectionString), true));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerPostgreSqlOperationalDbContext(connectionString), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new DuendePostgreSqlOperationalDbContext(connectionString), true));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlIdentityDbContext(connectionString),
                        false));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MigrationContext(new PostgreSqlAuditDbContext(connectionString), false));
                    break;
                case MigrationType.Saml:
                    Collection.Contexts.Add(
                        new MigrationContext(new PostgreSqlSamlConfigurationDbContext(connectionString), false));
                    Collection.Contexts.Add(
                        new MigrationContext(new PostgreSqlSamlArtifactDbContext(connectionString), false));
                    break;
                // As for every provider, WsFed adds only the configuration context and no second
                // context.
                case MigrationType.WsFed:
                    Collection.Contexts.Add(
                        new MigrationContext(new PostgreSqlWsFederationConfigurationDbContext(connectionString), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new PostgreSqlDataProtectionKeyDbContext(connectionString), false));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
