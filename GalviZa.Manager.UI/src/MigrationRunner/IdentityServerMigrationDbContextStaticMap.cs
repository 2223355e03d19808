/*
 * Maps each database provider and migration type to the concrete EF Core contexts that migrations
 * run against, and adds them to the inherited Collection. Each of the four provider overrides
 * switches on the migration type and builds the provider-specific context from the matching
 * options factory. It then wraps that context in a MigrationContext whose IsDuende flag is false
 * in every case. SamlDb is the only type that adds two contexts. Any type without a case throws
 * ArgumentOutOfRangeException. The admin UI configuration is passed straight to the base class.
 */
namespace GalviZa.Manager.MigrationRunner
{
    using System;
    using GalviZa.Manager.Hosting;
    using GalviZa.Manager.UI.Hosting.IdentityServer;

    /// <summary>
    /// Every context type below is named in code. Supporting a new migration type means adding a
    /// case to each of the four overrides, or that provider throws for it.
    /// </summary>
    public class IdentityServerMigrationDbContextStaticMap : MigrationManagerBase
    {
        /// <summary>
        /// Holds one options factory per migration target. The SAML configuration and SAML artifact
        /// contexts each take their own factory.
        /// </summary>
        private readonly IIdentityServerMigrationDbContextOptionsFactories migrationDbContextOptionsFactories;

        /// <summary>
        /// Only the factories argument is null-checked here, throwing ArgumentNullException. The
        /// configuration is handed to the base constructor as it is.
        /// </summary>
        public IdentityServerMigrationDbContextStaticMap(IIdentityServerMigrationDbContextOptionsFactories migrationDbContextOptionsFactories, BusinessLogic.Configuration.IAdminUIConfiguration adminUIConfiguration)
            : base(adminUIConfiguration)
        {
            this.migrationDbContextOptionsFactories = migrationDbContextOptionsFactories ??
                                                      throw new ArgumentNullException(
                                                          nameof(migrationDbContextOptionsFactories));
        }


        /// <summary>
        /// SQLite mapping. Each call constructs new context instances instead of reusing earlier
        /// ones, and then adds them wrapped with IsDuende false.
        /// </summary>
        protected override void PopulateSqliteDbContext(MigrationType schemaType)
        {
            switch (schemaType)
            {
                // IdsConfiguration and IdsExtendedConfiguration both build contexts whose options
                // come from CreateIdentityServerConnection(true). They share that connection
                // choice but draw on separate options factories.
                case MigrationType.IdsConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqliteConfigurationDbContext(
                            migrationDbContextOptionsFactories.IdsConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqliteExtendedConfigurationDbContext(
                            migrationDbContextOptionsFactories
                                .IdsExtendedConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                // IdsOperational is the only IdentityServer case whose context is built on
                // CreateOperationalConnection(true), through the PersistedGrantDbContext-based
                // type.
                case MigrationType.IdsOperational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqliteOperationalDbContext(
                            migrationDbContextOptionsFactories.IdsOperationalMigrationDbContextOptionsFactory), false));
                    break;
                // The identity context takes the factory named
                // IdeMigrationDbContextOptionsFactory. As in every case here, the wrapped context
                // is marked IsDuende false.
                case MigrationType.IdentityDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqliteIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.AuditDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new GalviZa.Manager.UI.Configurations.Migrations.SqliteAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory), false));
                    break;
                // SamlDb adds two entries, the configuration context and then the artifact
                // context, each from its own options factory. Every other case adds exactly one.
                case MigrationType.SamlDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqliteSamlConfigurationDbContext(
                            migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new SqliteSamlArtifactDbContext(
                            migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.WsFedDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqliteWsFederationConfigurationDbContext(
                            migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory), false));
                    break;
                // The data protection context is resolved through the UI.Hosting namespace and
                // built from DataProtectionKeyMigrationDbContextOptionsFactory.
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new UI.Hosting.SqliteDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory), false));
                    break;
                // Any MigrationType value without a case, including one cast from an undefined
                // integer, throws ArgumentOutOfRangeException without a parameter name. Nothing is
                // added for it.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// SQL Server mapping. It has the same cases and factories as the SQLite method, and only
        /// the context types change. For example, IdsConfiguration adds
        /// IdentityServerSqlServerConfigurationDbContext built from
        /// IdsConfigurationMigrationDbContextOptionsFactory.
        /// </summary>
        protected override void PopulateSqlServerDbContext(MigrationType schemaType)
        {
            switch (schemaType)
            {
                case MigrationType.IdsConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqlServerConfigurationDbContext(
                            migrationDbContextOptionsFactories.IdsConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqlServerExtendedConfigurationDbContext(
                            migrationDbContextOptionsFactories
                                .IdsExtendedConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsOperational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerSqlServerOperationalDbContext(
                            migrationDbContextOptionsFactories.IdsOperationalMigrationDbContextOptionsFactory), false));
                    break;
                // The identity database uses SqlServerIdentityDbContext with the same Ide factory
                // as the other providers.
                case MigrationType.IdentityDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqlServerIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.AuditDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new GalviZa.Manager.UI.Configurations.Migrations.SqlServerAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory), false));
                    break;
                // As with SQLite, SamlDb adds both the SAML configuration context and the SAML
                // artifact context, in that order.
                case MigrationType.SamlDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqlServerSamlConfigurationDbContext(
                            migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new SqlServerSamlArtifactDbContext(
                            migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.WsFedDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new SqlServerWsFederationConfigurationDbContext(
                            migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new UI.Hosting.SqlServerDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory), false));
                    break;
                // Unlisted types throw here before anything is added to Collection.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// MySQL mapping with the same case list. Its IdentityServer context types only forward the
        /// options factory and keep the base model unchanged.
        /// </summary>
        protected override void PopulateMySqlDbContext(MigrationType schemaType)
        {
            switch (schemaType)
            {
                case MigrationType.IdsConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerMySqlConfigurationDbContext(
                            migrationDbContextOptionsFactories.IdsConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerMySqlExtendedConfigurationDbContext(
                            migrationDbContextOptionsFactories
                                .IdsExtendedConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsOperational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerMySqlOperationalDbContext(
                            migrationDbContextOptionsFactories.IdsOperationalMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdentityDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new MySqlIdentityDbContext(
                            migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.AuditDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new GalviZa.Manager.UI.Configurations.Migrations.MySqlAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory), false));
                    break;
                // SamlDb again adds two MigrationContext entries, configuration first and artifact
                // second.
                case MigrationType.SamlDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new MySqlSamlConfigurationDbContext(
                            migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new MySqlSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.WsFedDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new MySqlWsFederationConfigurationDbContext(
                            migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory), false));
                    break;
                // The data protection context for MySQL is built from the shared
                // DataProtectionKeyMigrationDbContextOptionsFactory.
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new UI.Hosting.MySqlDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory), false));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// PostgreSQL mapping. Its three IdentityServer context types override OnModelCreating to
        /// use serial columns. For example,
        /// PopulatePostgreSqlDbContext(MigrationType.IdsOperational) adds a single MigrationContext
        /// wrapping IdentityServerPostgreSqlOperationalDbContext with IsDuende false. That
        /// context's model applies UseSerialColumns after the PersistedGrantDbContext model.
        /// </summary>
        protected override void PopulatePostgreSqlDbContext(MigrationType schemaType)
        {
            switch (schemaType)
            {
                case MigrationType.IdsConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerPostgreSqlConfigurationDbContext(
                            migrationDbContextOptionsFactories.IdsConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsExtendedConfiguration:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerPostgreSqlExtendedConfigurationDbContext(
                            migrationDbContextOptionsFactories
                                .IdsExtendedConfigurationMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdsOperational:
                    Collection.Contexts.Add(new MigrationContext(
                        new IdentityServerPostgreSqlOperationalDbContext(
                            migrationDbContextOptionsFactories.IdsOperationalMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.IdentityDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new PostgreSqlIdentityDbContext(
                            migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.AuditDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new GalviZa.Manager.UI.Configurations.Migrations.PostgreSqlAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory), false));
                    break;
                // SamlDb adds the PostgreSQL configuration and artifact contexts, each from its
                // own factory.
                case MigrationType.SamlDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new PostgreSqlSamlConfigurationDbContext(
                            migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory), false));
                    Collection.Contexts.Add(new MigrationContext(
                        new PostgreSqlSamlArtifactDbContext(
                            migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.WsFedDb:
                    Collection.Contexts.Add(new MigrationContext(
                        new PostgreSqlWsFederationConfigurationDbContext(
                            migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory), false));
                    break;
                case MigrationType.DataProtection:
                    Collection.Contexts.Add(new MigrationContext(
                        new UI.Hosting.PostgreSqlDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory), false));
                    break;
                // As in the other providers, an unlisted type throws ArgumentOutOfRangeException
                // and adds nothing.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
