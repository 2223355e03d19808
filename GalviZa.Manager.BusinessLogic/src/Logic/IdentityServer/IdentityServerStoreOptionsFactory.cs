/*
 * Supplies IdentityServer4 Entity Framework store options by implementing the base factory's two
 * schema hooks. Each override writes the given schema name to DefaultSchema, which places the
 * configuration or operational store's tables in that schema.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using IdentityServer4.EntityFramework.Options;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer;

public class IdentityServerStoreOptionsFactory : StoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>
{
    public IdentityServerStoreOptionsFactory(IAdminUIConfiguration adminUIConfiguration) : base(adminUIConfiguration)
    {
    }

    protected override void SetConfigurationStoreOptionsSchemaName(ConfigurationStoreOptions options,
        string schemaName) => options.DefaultSchema = schemaName;

    protected override void SetOperationalStoreOptionsSchemaName(OperationalStoreOptions options,
        string schemaName) => options.DefaultSchema = schemaName;
}
