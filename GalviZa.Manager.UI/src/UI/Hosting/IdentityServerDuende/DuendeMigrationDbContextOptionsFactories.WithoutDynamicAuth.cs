using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.UI.Extensions;
using Cydetra.WsFederation.EntityFramework.DbContexts;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using GalviZa.Shared.DbContexts;
using GalviZa.Identity;
using CYDETRA.Audit.EF;


namespace GalviZa.Manager.UI.Hosting.IdentityServerDuende
{
    /// <summary>
    /// Adds the three Duende store factories (configuration, extended configuration and persisted
    /// grants) to the six shared ones held by the base class, so one object supplies migration
    /// options for every context this host migrates.
    /// </summary>
    public class DuendeMigrationDbContextOptionsFactories :
        MigrationDbContextOptionsFactories,
        IDuendeMigrationDbContextOptionsFactories
    {
        /// <summary>
        /// The first six factories go straight to the base constructor; only the three Duende ones
        /// are checked and stored here.
        /// </summary>
        public DuendeMigrationDbContextOptionsFactories(
           IMigrationDbContextOptionsFactory<AuditDatabaseContext> auditMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<GalviZaDbContext> ideMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<SamlArtifactDbContext> samlArtifactMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> samlConfigurationMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> wsFedConfigurationmigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> dataProtectionKeyMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<global::Duende.IdentityServer.EntityFramework.DbContexts.ConfigurationDbContext> duendeConfigurationMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> duendeExtendedConfigurationMigrationDbContextOptionsFactory,
           IMigrationDbContextOptionsFactory<global::Duende.IdentityServer.EntityFramework.DbContexts.PersistedGrantDbContext> duendeOperationalMigrationDbContextOptionsFactory)
            : base(auditMigrationDbContextOptionsFactory,
                  ideMigrationDbContextOptionsFactory,
                  samlArtifactMigrationDbContextOptionsFactory,
                  samlConfigurationMigrationDbContextOptionsFactory,
                  wsFedConfigurationmigrationDbContextOptionsFactory,
                  dataProtectionKeyMigrationDbContextOptionsFactory)
        {
            // A null factory throws at construction, so a missing registration shows up when this
            // object is resolved, not at the first migration that needs it.
            DuendeConfigurationMigrationDbContextOptionsFactory = duendeConfigurationMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(duendeConfigurationMigrationDbContextOptionsFactory));
            DuendeExtendedConfigurationMigrationDbContextOptionsFactory = duendeExtendedConfigurationMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(duendeExtendedConfigurationMigrationDbContextOptionsFactory));
            DuendeOperationalMigrationDbContextOptionsFactory = duendeOperationalMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(duendeOperationalMigrationDbContextOptionsFactory));
        }

        /// <summary>
        /// Get-only, so each factory is fixed once the constructor has run.
        /// </summary>
        public IMigrationDbContextOptionsFactory<global::Duende.IdentityServer.EntityFramework.DbContexts.ConfigurationDbContext> DuendeConfigurationMigrationDbContextOptionsFactory { get; }
        public IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> DuendeExtendedConfigurationMigrationDbContextOptionsFactory { get; }
        public IMigrationDbContextOptionsFactory<global::Duende.IdentityServer.EntityFramework.DbContexts.PersistedGrantDbContext> DuendeOperationalMigrationDbContextOptionsFactory { get; }
    }
}
