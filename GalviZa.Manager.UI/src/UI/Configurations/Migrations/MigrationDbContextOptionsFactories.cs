using CYDETRA.Audit.EF;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Shared.DbContexts;

namespace GalviZa.Manager.UI.Configurations.Migrations;

/// <summary>
/// The migration options factories of the stores every identity platform has; the static maps
/// build each store's migration context from them.
/// </summary>
public interface IMigrationDbContextOptionsFactories
{
    /// <summary>
    /// Each property returns the factory for one context type, so a caller picks the store by
    /// property, not by type lookup.
    /// </summary>
    IMigrationDbContextOptionsFactory<AuditDatabaseContext> AuditMigrationDbContextOptionsFactory { get; }
    IMigrationDbContextOptionsFactory<GalviZaDbContext> IdeMigrationDbContextOptionsFactory { get; }
    IMigrationDbContextOptionsFactory<SamlArtifactDbContext> SamlArtifactMigrationDbContextOptionsFactory { get; }
    IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> SamlConfigurationMigrationDbContextOptionsFactory { get; }
    IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> DataProtectionKeyMigrationDbContextOptionsFactory { get; }
    IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> CydetraDynamicAutMigrationDbContextOptionsFactory { get; }
}

/// <summary>
/// Holds the six migration options factories for the lifetime of the instance.
/// </summary>
public class MigrationDbContextOptionsFactories : IMigrationDbContextOptionsFactories
{
    /// <summary>
    /// The container fills each parameter by its closed generic type, so parameter order does not
    /// matter to it.
    /// </summary>
    public MigrationDbContextOptionsFactories(
        IMigrationDbContextOptionsFactory<AuditDatabaseContext> auditMigrationDbContextOptionsFactory,
        IMigrationDbContextOptionsFactory<GalviZaDbContext> ideMigrationDbContextOptionsFactory,
        IMigrationDbContextOptionsFactory<SamlArtifactDbContext> samlArtifactMigrationDbContextOptionsFactory,
        IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> samlConfigurationMigrationDbContextOptionsFactory,
        IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> dataProtectionKeyMigrationDbContextOptionsFactory,
        IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> cydetraDynamicAuthMigrationDbContextOptionsFactory)
    {
        // A null factory throws ArgumentNullException at construction, so none of the properties
        // is ever null.
        AuditMigrationDbContextOptionsFactory = auditMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(auditMigrationDbContextOptionsFactory));
        IdeMigrationDbContextOptionsFactory = ideMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(ideMigrationDbContextOptionsFactory));
        SamlArtifactMigrationDbContextOptionsFactory = samlArtifactMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(samlArtifactMigrationDbContextOptionsFactory));
        SamlConfigurationMigrationDbContextOptionsFactory = samlConfigurationMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(samlConfigurationMigrationDbContextOptionsFactory));
        DataProtectionKeyMigrationDbContextOptionsFactory = dataProtectionKeyMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(dataProtectionKeyMigrationDbContextOptionsFactory));
        CydetraDynamicAutMigrationDbContextOptionsFactory = cydetraDynamicAuthMigrationDbContextOptionsFactory ?? throw new ArgumentNullException(nameof(cydetraDynamicAuthMigrationDbContextOptionsFactory));
    }

    /// <summary>
    /// These are get-only and set once in the constructor, so the set of factories cannot change
    /// afterwards.
    /// </summary>
    public IMigrationDbContextOptionsFactory<AuditDatabaseContext> AuditMigrationDbContextOptionsFactory { get; }
    public IMigrationDbContextOptionsFactory<GalviZaDbContext> IdeMigrationDbContextOptionsFactory { get; }
    public IMigrationDbContextOptionsFactory<SamlArtifactDbContext> SamlArtifactMigrationDbContextOptionsFactory { get; }
    public IMigrationDbContextOptionsFactory<SamlConfigurationDbContext> SamlConfigurationMigrationDbContextOptionsFactory { get; }
    public IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> DataProtectionKeyMigrationDbContextOptionsFactory { get; }
    public IMigrationDbContextOptionsFactory<CydetraDynamicAuthDbContext> CydetraDynamicAutMigrationDbContextOptionsFactory { get; }
}
