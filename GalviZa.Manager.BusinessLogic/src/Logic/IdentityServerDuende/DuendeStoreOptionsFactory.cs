/*
 * Passes the Duende operational and configuration store option types to the shared
 * StoreOptionsFactory base and supplies its two schema hooks. Each hook writes the given schema
 * name into that options type's DefaultSchema, so both stores use the same schema.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using Duende.IdentityServer.EntityFramework.Options;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendeStoreOptionsFactory(IAdminUIConfiguration adminUIConfiguration) : StoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>(adminUIConfiguration)
{
    protected override void SetConfigurationStoreOptionsSchemaName(ConfigurationStoreOptions options, string schemaName)
    {
        options.DefaultSchema = schemaName;
    }

    protected override void SetOperationalStoreOptionsSchemaName(OperationalStoreOptions options, string schemaName)
    {
        options.DefaultSchema = schemaName;
    }
}
