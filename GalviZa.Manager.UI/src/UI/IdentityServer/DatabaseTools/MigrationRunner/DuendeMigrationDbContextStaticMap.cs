/*
 * Builds the EF Core migration contexts for one store type on one database provider by
 * constructing each context class directly, without reflection. Each of the four overridden
 * populate methods switches on the MigrationType. It adds one or more provider-specific context
 * objects to the inherited Collection.Contexts, and passes each one the matching options factory
 * read from the injected factories object. The same factory property feeds a given store on every
 * provider, so only the context class differs between the SQLite, SQL Server, MySQL and PostgreSQL
 * methods. Any store type a method does not list throws ArgumentOutOfRangeException, and that
 * method adds nothing.
 */
using System;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.Hosting.IdentityServerDuende;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.UI.IdentityServer.DatabaseTools.MigrationRunner
{
    /// <summary>
    /// Static, reflection-free factory for creating EF Core migration DbContext instances.
    /// </summary>
    public class DuendeMigrationDbContextStaticMap : MigrationManagerBase
    {
        /// <summary>
        /// One options factory per store, read by every populate method. The constructor guarantees
        /// the field itself is never null, so the switch cases read its properties with no null
        /// checks of their own.
        /// </summary>
        private readonly IDuendeMigrationDbContextOptionsFactories migrationDbContextOptionsFactories;

        /// <summary>
        /// Creates an instance of <see cref="DuendeMigrationDbContextStaticMap"/>.
        /// </summary>
        /// <param name="migrationDbContextOptionsFactories">An instance of type <see cref="IDuendeMigrationDbContextOptionsFactories"/>.</param>
        /// <param name="adminUIConfiguration">An instance of type <see cref="IAdminUIConfiguration"/>.</param>
        public DuendeMigrationDbContextStaticMap(IDuendeMigrationDbContextOptionsFactories migrationDbContextOptionsFactories, IAdminUIConfiguration adminUIConfiguration)
            : base(adminUIConfiguration)
        {
            // Rejecting null here makes a misconfigured container fail at construction time.
            // Without this check, the failure would come later as a NullReferenceException in the
            // first populate call that reads a factory property.
            this.migrationDbContextOptionsFactories = migrationDbContextOptionsFactories ?? throw new ArgumentNullException(nameof(migrationDbContextOptionsFactories));
        }

        /// <summary>
        /// SQLite variant. For example, MigrationType.Audit adds a single SqliteAuditDbContext
        /// built from AuditMigrationDbContextOptionsFactory, so the collection grows by exactly one
        /// entry for that call.
        /// </summary>
        protected override void PopulateSqliteDbContext(MigrationType schemaType)
        {
            // Each case reads one property of the factories object and adds the context built from
            // it. No case checks whether an equal context is already in Collection.Contexts.
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new DuendeSqliteConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new DuendeSqliteExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new DuendeSqliteOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new SqliteIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new SqliteAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                    break;
                // Saml is the only store type in all four switches that adds two contexts in one
                // call. The configuration context is added first and the artifact context second,
                // so this case grows the collection by two entries.
                case MigrationType.Saml:
                    Collection.Contexts.Add(new SqliteSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                    Collection.Contexts.Add(new SqliteSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new SqliteWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new SqliteDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                    break;
                // CydetraDynamicAuthentication has a case for SQLite, SQL Server and PostgreSQL, but
                // not for MySQL.
                case MigrationType.CydetraDynamicAuth:
                    Collection.Contexts.Add(new SqliteCydetraDynamicAuthDbContext(migrationDbContextOptionsFactories.CydetraDynamicAutMigrationDbContextOptionsFactory));
                    break;
                // Reached by any MigrationType not matched above. The exception is created with
                // its default message and no parameter name, so the caller learns only that the
                // value was out of range, not which one.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// SQL Server variant. It handles the same nine store types as the SQLite method, case for
        /// case, with SQL Server context classes. Each case passes the very same options factory
        /// property that the SQLite case for that store uses.
        /// </summary>
        protected override void PopulateSqlServerDbContext(MigrationType schemaType)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new DuendeSqlServerConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new DuendeSqlServerExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new DuendeSqlServerOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new SqlServerIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new SqlServerAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                    break;
                // As on every provider, Saml yields a configuration context followed by an
                // artifact context, each built from its own options factory.
                case MigrationType.Saml:
                    Collection.Contexts.Add(new SqlServerSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                    Collection.Contexts.Add(new SqlServerSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new SqlServerWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new SqlServerDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.CydetraDynamicAuth:
                    Collection.Contexts.Add(new SqlServerCydetraDynamicAuthDbContext(migrationDbContextOptionsFactories.CydetraDynamicAutMigrationDbContextOptionsFactory));
                    break;
                // The same rule applies as in the SQLite method: an unmatched value adds nothing
                // and throws with the default message.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// MySQL has no CydetraDynamicAuthentication case, so requesting that store on MySQL reaches
        /// the default branch and throws ArgumentOutOfRangeException.
        /// </summary>
        protected override void PopulateMySqlDbContext(MigrationType schemaType)
        {
            // Only eight store types are handled here, against nine in the other three methods.
            // Any request for an unlisted store adds nothing to the collection before the default
            // branch throws.
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new DuendeMySqlConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new DuendeMySqlExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new DuendeMySqlOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new MySqlIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new MySqlAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                    break;
                // Both SAML contexts are added in the same order as on the other providers:
                // configuration first, then artifact.
                case MigrationType.Saml:
                    Collection.Contexts.Add(new MySqlSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                    Collection.Contexts.Add(new MySqlSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new MySqlWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MySqlDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// PostgreSQL variant. It has the same nine cases as the SQLite and SQL Server methods,
        /// each paired with the same options factory property, and only the context classes differ.
        /// </summary>
        protected override void PopulatePostgreSqlDbContext(MigrationType schemaType)
        {
            switch (schemaType)
            {
                case MigrationType.Configuration:
                    Collection.Contexts.Add(new DuendePostgreSqlConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.ExtendedConfiguration:
                    Collection.Contexts.Add(new DuendePostgreSqlExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Operational:
                    Collection.Contexts.Add(new DuendePostgreSqlOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Identity:
                    Collection.Contexts.Add(new PostgreSqlIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.Audit:
                    Collection.Contexts.Add(new PostgreSqlAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                    break;
                // Saml again adds two PostgreSQL contexts, configuration then artifact, so this
                // one call grows the collection by two.
                case MigrationType.Saml:
                    Collection.Contexts.Add(new PostgreSqlSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                    Collection.Contexts.Add(new PostgreSqlSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.WsFed:
                    Collection.Contexts.Add(new PostgreSqlWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new PostgreSqlDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                    break;
                case MigrationType.CydetraDynamicAuth:
                    Collection.Contexts.Add(new PostgreSqlCydetraDynamicAuthDbContext(migrationDbContextOptionsFactories.CydetraDynamicAutMigrationDbContextOptionsFactory));
                    break;
                // Unlisted values end here and throw ArgumentOutOfRangeException with no message,
                // after nothing has been added.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
