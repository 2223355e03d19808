/*
 * Supplies Duende IdentityServer's Entity Framework operational and configuration store options to
 * a shared generic options factory, which is built from the admin UI configuration.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Features.IdentityServerManagement;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Microsoft.Extensions.Configuration;
using Duende.IdentityServer.EntityFramework.Options;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeStoreOptionsFactory : StoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>
{
    public DuendeStoreOptionsFactory(IAdminUIConfiguration adminUIConfiguration) : base(adminUIConfiguration)
    {
    }

    /// <summary>
    /// Both overrides write the given schema name into DefaultSchema, which places each store's
    /// tables in that schema.
    /// </summary>
    protected override void SetConfigurationStoreOptionsSchemaName(ConfigurationStoreOptions options, string schemaName) => options.DefaultSchema = schemaName;
    protected override void SetOperationalStoreOptionsSchemaName(OperationalStoreOptions options, string schemaName) => options.DefaultSchema = schemaName;
}
