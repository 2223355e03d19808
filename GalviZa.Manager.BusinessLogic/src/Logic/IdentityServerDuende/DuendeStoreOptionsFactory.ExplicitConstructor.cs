/*
 * Adapts the shared store options factory to Duende's EntityFramework options types. Whatever
 * schema name these overrides receive is written to DefaultSchema on both the configuration and
 * the operational store options.
 */
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Shared;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeStoreOptionsFactory : StoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>
{
    /// <summary>
    /// Passes the admin UI configuration straight to the base class and does no setup of its own.
    /// </summary>
    public DuendeStoreOptionsFactory(IAdminUIConfiguration adminUIConfiguration) : base(adminUIConfiguration)
    {
    }

    protected override void SetConfigurationStoreOptionsSchemaName(ConfigurationStoreOptions options, string schemaName)
    {
        options.DefaultSchema = schemaName;
    }

    protected override void SetOperationalStoreOptionsSchemaName(OperationalStoreOptions options, string schemaName)
    {
        options.DefaultSchema = schemaName;
    }
}
