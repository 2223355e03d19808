/*
 * Builds the admin UI's runtime configuration from an IDuendeAdminUISettings instance. It hands
 * the settings and migration settings to the shared base first, then copies connection strings,
 * schema names, audit and token options into its own properties. The migration choice, feature
 * flags and webhooks are rebuilt as new objects instead of being shared with the settings.
 * Validate adds a connection string check before the base validation runs.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Configuration.Options;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;

namespace GalviZa.Manager.BusinessLogic.Configuration;

internal class AdminUIConfiguration : AdminUIConfigurationShared
{
    public AdminUIConfiguration(IDuendeAdminUISettings settings, IAdminUIMigrationSettings migrationSettings) : base(settings, migrationSettings)
    {
        // Keeps the source settings reachable through the settings property; a null argument
        // throws ArgumentNullException.
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));

        // Any MigrationOptions value not listed here, including None, maps to MigrationType.None,
        // so no migrations run. Both maps to the combined GalviZaAndDuende type.
        MigrationToExecute = settings.MigrationOptions switch
        {
            MigrationOptions.AlreadyExistingSchema => MigrationType.AlreadyExistingSchema,
            MigrationOptions.Duende => MigrationType.Duende,
            MigrationOptions.GalviZa => MigrationType.GalviZa,
            MigrationOptions.Both => MigrationType.GalviZaAndDuende,
            _ => MigrationType.None,
        };

        IdentityServerConnectionString = settings.IdentityServerConnectionString;
        OperationalConnectionString = settings.OperationalConnectionString;
        AuditRecordsConnectionString = settings.AuditRecordsConnectionString;
        OperationalStoreSchemaName = settings.OperationalStoreSchemaName;
        ConfigurationStoreSchemaName = settings.ConfigurationStoreSchemaName;
        StoredProcedureSchemaPrefix = settings.StoredProcedureSchemaPrefix;
        AuditRecordsCulture = settings.AuditRecordsCulture;
        AuditReadActions = settings.AuditReadActions;
        AdminUiTokenTypes = settings.AdminUiTokenTypes;
        // Each flag is copied into a new object except EnableConfigurationPersistence, which is
        // set to true whatever the settings hold.
        FeatureFlagOptions = new()
        {
            DefaultUserValidation = settings.FeatureFlagOptions.DefaultUserValidation,
            AddUserPassword = settings.FeatureFlagOptions.AddUserPassword,
            EnableEnforcerAuthorization = settings.FeatureFlagOptions.EnableEnforcerAuthorization,
            EnableSharedScopes = settings.FeatureFlagOptions.EnableSharedScopes,
            EnableSessionManagement = settings.FeatureFlagOptions.EnableSessionManagement,
            EnableDynamicAuthentication = settings.FeatureFlagOptions.EnableDynamicAuthentication,
            EnableRoleClaims = settings.FeatureFlagOptions.EnableRoleClaims,
            EnableConfigurationPersistence = true
        };

        // ClientId and ClientSecret become null when the settings have no webhook options, and the
        // dictionary always starts empty, so later code can use it without a null check.
        WebhookOptions = new WebhookOptions
        {
            ClientId = settings.WebhookOptions?.ClientId,
            ClientSecret = settings.WebhookOptions?.ClientSecret,
            Webhooks = new Dictionary<WebhookNames, WebhookValueOptions>()
        };
        if (settings.WebhookOptions?.Webhooks != null)
        {
            foreach (var item in settings.WebhookOptions.Webhooks)
            {
                // Only each entry's Url is carried over; Dictionary.Add throws if a WebhookNames
                // key is added twice.
                WebhookOptions.Webhooks.Add(item.Key, new WebhookValueOptions
                {
                    Url = item.Value.Url
                });
            }
        }
    }

    public IDuendeAdminUISettings settings { get; }

    /// <summary>
    /// The connection string is required only when the inherited DatabaseConnectionFactoryType is
    /// Default; with Default, a value of "  " throws, while any other factory type skips this check
    /// and relies on base.Validate.
    /// </summary>
    public void Validate()
    {
        if (DatabaseConnectionFactoryType == DatabaseConnectionFactoryType.Default
            && string.IsNullOrWhiteSpace(IdentityServerConnectionString))
        {
            throw new InvalidConfigurationException("IdentityServerConnectionString cannot be null or empty");
        }

        base.Validate();
    }
}
