/*
 * Extends the shared migration options-factory contract with one typed factory per identity-server
 * database context, so each context's migrations can be configured separately.
 */
using Duende.IdentityServer.EntityFramework.DbContexts;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using Cydetra.WsFederation.EntityFramework.DbContexts;

namespace GalviZa.Manager.UI.Hosting.IdentityServerDuende;

public interface IDuendeMigrationDbContextOptionsFactories : IMigrationDbContextOptionsFactories
{
    /// <summary>
    /// All four members are getter-only, so the implementing class decides which factory instance
    /// backs each context.
    /// </summary>
    IMigrationDbContextOptionsFactory<WsFederationConfigurationDbContext> WsFedConfigurationmigrationDbContextOptionsFactory
    {
        get;
    }

    /// <summary>
    /// Typed to Duende's persisted-grant context, the operational store, kept apart from the
    /// configuration contexts.
    /// </summary>
    IMigrationDbContextOptionsFactory<PersistedGrantDbContext> DuendeOperationalMigrationDbContextOptionsFactory
    {
        get;
    }

    IMigrationDbContextOptionsFactory<ConfigurationDbContext> DuendeConfigurationMigrationDbContextOptionsFactory
    {
        get;
    }

    IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext> DuendeExtendedConfigurationMigrationDbContextOptionsFactory
    {
        get;
    }
}
