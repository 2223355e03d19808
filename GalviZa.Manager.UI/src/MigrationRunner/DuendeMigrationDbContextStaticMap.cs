/*
 * Fills the inherited context collection with the provider-specific DbContexts for one schema
 * type. Each of the four overrides handles one database engine and maps the same eight single
 * schema types to that engine's context classes. Every case constructs new contexts from an
 * options factory in the injected factory set; SamlIdP is the only case that adds two contexts.
 * Any other type, such as AllSchema or IdentityOnly, reaches the default branch and throws
 * ArgumentOutOfRangeException with no context added.
 */
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Hosting;
using GalviZa.Manager.UI.Hosting;
using GalviZa.Manager.UI.Hosting.IdentityServerDuende;

namespace GalviZa.Manager.MigrationRunner;

public class DuendeMigrationDbContextStaticMap : MigrationManagerBase
{
    /// <summary>
    /// Holds one options factory per schema kind. The same factory property is handed to all four
    /// engines' contexts for that kind, so nothing here varies the options by engine.
    /// </summary>
    private readonly IDuendeMigrationDbContextOptionsFactories migrationDbContextOptionsFactories;

    /// <summary>
    /// A null factory set throws; the configuration is only passed through to the base class.
    /// </summary>
    public DuendeMigrationDbContextStaticMap(IDuendeMigrationDbContextOptionsFactories migrationDbContextOptionsFactories, IAdminUIConfiguration adminUIConfiguration) : base(adminUIConfiguration)
    {
        this.migrationDbContextOptionsFactories = migrationDbContextOptionsFactories ?? throw new ArgumentNullException(nameof(migrationDbContextOptionsFactories));
    }

    /// <summary>
    /// SQLite variant. Its configuration, operational and identity contexts carry type names that
    /// DbContextInitialMigrationStaticMap recognises. The extended, audit, SAML, WS-Federation and
    /// data protection contexts do not appear in that map.
    /// </summary>
    protected override void PopulateSqliteDbContext(MigrationType schemaType)
    {
        switch (schemaType)
        {
            case MigrationType.Duende:
                Collection.Contexts.Add(new DuendeSqliteConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.DuendeExtended:
                // DuendeExtended gets its own context class and options factory, separate from the
                // Duende configuration context.
                Collection.Contexts.Add(new DuendeSqliteExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer11:
                // IdentityServer11 yields the operational context, not a configuration one.
                Collection.Contexts.Add(new DuendeSqliteOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer9:
                // IdentityServer9 yields the identity context, built from the
                // IdeMigrationDbContextOptionsFactory property.
                Collection.Contexts.Add(new SqliteIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                break;

            case MigrationType.AuditModule:
                Collection.Contexts.Add(new SqliteAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                break;

            // Two contexts are added for one schema type, so the collection grows by two here,
            // with the configuration context ahead of the artifact context.
            case MigrationType.SamlIdP:
                Collection.Contexts.Add(new SqliteSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                Collection.Contexts.Add(new SqliteSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                break;

            case MigrationType.WsFederation:
                Collection.Contexts.Add(new SqliteWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                break;

            case MigrationType.DataProtectionKey:
                Collection.Contexts.Add(new SqliteDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                break;

            // Composite and any other unhandled types throw here, with no parameter name or
            // message.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// SQL Server variant, with the same mapping as SQLite case for case but using SqlServer
    /// context classes.
    /// </summary>
    protected override void PopulateSqlServerDbContext(MigrationType schemaType)
    {
        switch (schemaType)
        {
            case MigrationType.Duende:
                Collection.Contexts.Add(new DuendeSqlServerConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.DuendeExtended:
                Collection.Contexts.Add(new DuendeSqlServerExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer11:
                Collection.Contexts.Add(new DuendeSqlServerOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer9:
                Collection.Contexts.Add(new SqlServerIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                break;

            case MigrationType.AuditModule:
                Collection.Contexts.Add(new SqlServerAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                break;

            // As with the other engines, SAML contributes a configuration context followed by an
            // artifact context.
            case MigrationType.SamlIdP:
                Collection.Contexts.Add(new SqlServerSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                Collection.Contexts.Add(new SqlServerSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                break;

            case MigrationType.WsFederation:
                Collection.Contexts.Add(new SqlServerWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                break;

            case MigrationType.DataProtectionKey:
                Collection.Contexts.Add(new SqlServerDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                break;

            // Reached by any type outside the eight handled ones; nothing has been added to the
            // collection when it throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// MySQL variant. The Duende-prefixed classes cover the configuration, extended configuration
    /// and operational schemas, while the rest carry only the engine prefix.
    /// </summary>
    protected override void PopulateMySqlDbContext(MigrationType schemaType)
    {
        switch (schemaType)
        {
            case MigrationType.Duende:
                Collection.Contexts.Add(new DuendeMySqlConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.DuendeExtended:
                Collection.Contexts.Add(new DuendeMySqlExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer11:
                Collection.Contexts.Add(new DuendeMySqlOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer9:
                Collection.Contexts.Add(new MySqlIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                break;

            case MigrationType.AuditModule:
                Collection.Contexts.Add(new MySqlAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                break;

            // The two SAML contexts take separate factories: the configuration factory for the
            // first, the artifact factory for the second.
            case MigrationType.SamlIdP:
                Collection.Contexts.Add(new MySqlSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                Collection.Contexts.Add(new MySqlSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                break;

            case MigrationType.WsFederation:
                Collection.Contexts.Add(new MySqlWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                break;

            case MigrationType.DataProtectionKey:
                Collection.Contexts.Add(new MySqlDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                break;

            // Unsupported types throw ArgumentOutOfRangeException here, exactly as in the other
            // engines.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// PostgreSQL variant with the same eight cases; a new schema type needs a matching case here
    /// and in the three engines above.
    /// </summary>
    protected override void PopulatePostgreSqlDbContext(MigrationType schemaType)
    {
        switch (schemaType)
        {
            case MigrationType.Duende:
                Collection.Contexts.Add(new DuendePostgreSqlConfigurationDbContext(migrationDbContextOptionsFactories.DuendeConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.DuendeExtended:
                Collection.Contexts.Add(new DuendePostgreSqlExtendedConfigurationDbContext(migrationDbContextOptionsFactories.DuendeExtendedConfigurationMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer11:
                Collection.Contexts.Add(new DuendePostgreSqlOperationalDbContext(migrationDbContextOptionsFactories.DuendeOperationalMigrationDbContextOptionsFactory));
                break;

            case MigrationType.IdentityServer9:
                Collection.Contexts.Add(new PostgreSqlIdentityDbContext(migrationDbContextOptionsFactories.IdeMigrationDbContextOptionsFactory));
                break;

            case MigrationType.AuditModule:
                Collection.Contexts.Add(new PostgreSqlAuditDbContext(migrationDbContextOptionsFactories.AuditMigrationDbContextOptionsFactory));
                break;

            // The order of these two adds is the order the contexts take in the collection.
            case MigrationType.SamlIdP:
                Collection.Contexts.Add(new PostgreSqlSamlConfigurationDbContext(migrationDbContextOptionsFactories.SamlConfigurationMigrationDbContextOptionsFactory));
                Collection.Contexts.Add(new PostgreSqlSamlArtifactDbContext(migrationDbContextOptionsFactories.SamlArtifactMigrationDbContextOptionsFactory));
                break;

            case MigrationType.WsFederation:
                Collection.Contexts.Add(new PostgreSqlWsFederationConfigurationDbContext(migrationDbContextOptionsFactories.WsFedConfigurationmigrationDbContextOptionsFactory));
                break;

            case MigrationType.DataProtectionKey:
                Collection.Contexts.Add(new PostgreSqlDataProtectionKeyDbContext(migrationDbContextOptionsFactories.DataProtectionKeyMigrationDbContextOptionsFactory));
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
