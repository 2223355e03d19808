/*
 * Gathers the migration options factories for every database context the Duende-based host
 * migrates, one per context type. Six go to the MigrationDbContextOptionsFactories base. Four are
 * kept here as read-only properties: Duende configuration, extended configuration, operational
 * data and WS-Federation configuration. A consumer can take this single object and pick the
 * factory for each context from it, instead of receiving ten separate factories.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Shared.DbContexts;
using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.WsFederation.EntityFramework.DbContexts;

namespace GalviZa.Manager.UI.Hosting.IdentityServerDuende
{
    /// <summary>
    /// Implements IDuendeMigrationDbContextOptionsFactories by adding the Duende and WS-Federation
    /// factories to what the shared base holds.
    /// </summary>
    public class DuendeMigrationDbContextOptionsFactories : MigrationDbContextOptionsFactories, IDuendeMigrationDbContextOptionsFactories
    {
        /// <summary>
        /// All ten factories come in through DI. The WS-Federation factory is not passed to the
        /// base; it is stored here alongside the three Duende ones.
        /// </summary>
        public DuendeMigrationDbContextOptionsFactories(
            IMigrationDbContextOptionsFactory<AuditDatabaseContext> auditMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<GalviZaDbContext> ideMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<SamlArtifactDbContext> samlArtifactMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> samlConfigurationMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> wsFedConfigurationmigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> dataProtectionKeyMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<ConfigurationDbContext> duendeConfigurationMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> duendeExtendedConfigurationMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<PersistedGrantDbContext> duendeOperationalMigrationDbContextOptionsFactory,
            IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> cydetraDynamicAuthMigrationDbContextOptionsFactory)
            : base(auditMigrationDbContextOptionsFactory, ideMigrationDbContextOptionsFactory, samlArtifactMigrationDbContextOptionsFactory,
                  samlConfigurationMigrationDbContextOptionsFactory, dataProtectionKeyMigrationDbContextOptionsFactory, cydetraDynamicAuthMigrationDbContextOptionsFactory)
        {
            // Each of the four is null-checked in the constructor. A missing one therefore fails
            // when this object is built, not later when a migration asks for it.
            DuendeConfigurationMigrationDbContextOptionsFactory = duendeConfigurationMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(duendeConfigurationMigrationDbContextOptionsFactory));
            DuendeExtendedConfigurationMigrationDbContextOptionsFactory = duendeExtendedConfigurationMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(duendeExtendedConfigurationMigrationDbContextOptionsFactory));
            DuendeOperationalMigrationDbContextOptionsFactory = duendeOperationalMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(duendeOperationalMigrationDbContextOptionsFactory));
            WsFedConfigurationmigrationDbContextOptionsFactory = wsFedConfigurationmigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(wsFedConfigurationmigrationDbContextOptionsFactory));
        }

        /// <summary>
        /// Set once in the constructor and never null afterwards, like the other three properties.
        /// </summary>
        public IMigrationDbContextOptionsFactory<ConfigurationDbContext> DuendeConfigurationMigrationDbContextOptionsFactory { get; }

        public IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> DuendeExtendedConfigurationMigrationDbContextOptionsFactory { get; }

        /// <summary>
        /// Supplies options for PersistedGrantDbContext, the context behind the operational store.
        /// </summary>
        public IMigrationDbContextOptionsFactory<PersistedGrantDbContext> DuendeOperationalMigrationDbContextOptionsFactory { get; }

        /// <summary>
        /// Held here rather than in the base, so only this Duende-specific type exposes the
        /// WS-Federation factory.
        /// </summary>
        public IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> WsFedConfigurationmigrationDbContextOptionsFactory { get; }
    }
}
