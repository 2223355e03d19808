/*
 * Builds the operational and configuration store option objects, applying a schema name from the
 * admin UI configuration when one is set. Each Create call returns a new instance made through the
 * parameterless constructor. When the configured name is null, empty or whitespace, the instance
 * keeps whatever schema its type defaults to. Subclasses decide how a schema name is written onto
 * their concrete option types, so this logic can serve different store option classes.
 */
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared;

/// <summary>
/// A genericised Store Options Factory.
/// </summary>
public abstract class StoreOptionsFactory<TOperationalStoreOptions, TConfigurationStoreOptions> : IStoreOptionsFactory<TOperationalStoreOptions, TConfigurationStoreOptions>
        where TOperationalStoreOptions : new()
        where TConfigurationStoreOptions : new()
{
    private readonly IAdminUIConfiguration adminUIConfiguration;

    /// <summary>
    /// Called only with a name that is not blank; subclasses write it onto the concrete option
    /// object.
    /// </summary>
    protected abstract void SetOperationalStoreOptionsSchemaName(TOperationalStoreOptions options, string schemaName);
    protected abstract void SetConfigurationStoreOptionsSchemaName(TConfigurationStoreOptions options, string schemaName);

    public StoreOptionsFactory(IAdminUIConfiguration adminUIConfiguration)
    {
        this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
    }

    public TConfigurationStoreOptions CreateConfigurationStoreOptions()
    {
        var configurationStoreOptions = new TConfigurationStoreOptions();

        // A value such as "   " counts as not set, so the setter is skipped and the default schema
        // stays.
        if (!string.IsNullOrWhiteSpace(this.adminUIConfiguration.ConfigurationStoreSchemaName))
        {
            SetConfigurationStoreOptionsSchemaName(configurationStoreOptions, this.adminUIConfiguration.ConfigurationStoreSchemaName);
        }

        return configurationStoreOptions;
    }

    public TOperationalStoreOptions CreateOperationalStoreOptions()
    {
        var operationalStoreOptions = new TOperationalStoreOptions();

        if (!string.IsNullOrWhiteSpace(this.adminUIConfiguration.OperationalStoreSchemaName))
        {
            SetOperationalStoreOptionsSchemaName(operationalStoreOptions, this.adminUIConfiguration.OperationalStoreSchemaName);
        }

        return operationalStoreOptions;
    }
}
