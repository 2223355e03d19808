/*
 * Builds fresh store option objects for the operational and configuration stores. Because the
 * option types are known only as generic parameters, subclasses supply how a schema name is
 * written through two abstract hooks, which run only when the admin UI configuration provides a
 * name.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared
{
    /// <summary>
    /// Creates the operational and configuration store options, applying any configured schema names.
    /// </summary>
    public abstract class StoreOptionsFactory<TOperationalStoreOptions, TConfigurationStoreOptions> : IStoreOptionsFactory<TOperationalStoreOptions, TConfigurationStoreOptions> where TOperationalStoreOptions : new() where TConfigurationStoreOptions : new()
    {
        private readonly IAdminUIConfiguration adminUIConfiguration;

        public StoreOptionsFactory(IAdminUIConfiguration adminUIConfiguration)
        {
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
        }

        public TConfigurationStoreOptions CreateConfigurationStoreOptions()
        {
            var result = new TConfigurationStoreOptions();
            // A null, empty or whitespace-only name such as "  " leaves the schema at the option
            // type's default rather than setting a blank schema.
            if (!string.IsNullOrWhiteSpace(this.adminUIConfiguration.ConfigurationStoreSchemaName))
            {
                this.SetConfigurationStoreOptionsSchemaName(result, this.adminUIConfiguration.ConfigurationStoreSchemaName);
            }
            return result;
        }

        public TOperationalStoreOptions CreateOperationalStoreOptions()
        {
            var result = new TOperationalStoreOptions();
            if (!string.IsNullOrWhiteSpace(this.adminUIConfiguration.OperationalStoreSchemaName))
            {
                this.SetOperationalStoreOptionsSchemaName(result, this.adminUIConfiguration.OperationalStoreSchemaName);
            }
            return result;
        }

        /// <summary>
        /// Called only with a non-blank schema name and a newly created options instance.
        /// </summary>
        protected abstract void SetOperationalStoreOptionsSchemaName(TOperationalStoreOptions options, string schemaName);

        protected abstract void SetConfigurationStoreOptionsSchemaName(TConfigurationStoreOptions options, string schemaName);
    }
}
