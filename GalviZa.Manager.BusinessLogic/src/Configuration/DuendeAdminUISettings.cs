/*
 * Holds the admin UI settings and fills them from an IConfiguration through the configuration
 * constructor, or leaves them for callers to set through the parameterless one. Single values are
 * read key by key with defaults, while feature flags and webhook settings are bound from
 * configuration sections.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using Microsoft.Extensions.Configuration;
using System;

namespace GalviZa.Manager.BusinessLogic.Configuration
{
    public class DuendeAdminUISettings : AdminUISharedSettings, IDuendeAdminUISettings
    {
        /// <summary>
        /// Defaults to None, which AdminUIConfiguration maps to no migrations; the configuration
        /// constructor does not read this value.
        /// </summary>
        public MigrationOptions MigrationOptions { get; set; } = MigrationOptions.None;

        public DuendeAdminUISettings() { }

        public DuendeAdminUISettings(IConfiguration configuration)
            : base(configuration)
        {
            ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));

            // This must be read first because the operational, audit-records and data-protection
            // strings fall back to it: with only IdentityServerConnectionString=X configured, all
            // four end up X, and if it is absent it is empty.
            IdentityServerConnectionString = configuration.GetValue<string>("IdentityServerConnectionString", string.Empty);
            OperationalConnectionString = configuration.TryGetValue<string>("OperationalConnectionString", IdentityServerConnectionString);
            AuditRecordsConnectionString = configuration.TryGetValue<string>("AuditRecordsConnectionString", IdentityServerConnectionString);
            DataProtectionConnectionString = configuration.TryGetValue<string>("DataProtectionConnectionString", IdentityServerConnectionString);
            OperationalStoreSchemaName = configuration.GetValue<string>("OperationalStoreSchemaName", string.Empty);
            ConfigurationStoreSchemaName = configuration.GetValue<string>("ConfigurationStoreSchemaName", string.Empty);
            StoredProcedureSchemaPrefix = configuration.TryGetValue<string>("StoredProcedureSchemaPrefix", "dbo");
            // Read from the key AdminUIJwtTypes, not the property name. Defaults to Bearer (plain access tokens).
            AdminUiTokenTypes = configuration.GetValue<AdminUiSupportedTokens>("AdminUIJwtTypes", AdminUiSupportedTokens.Bearer);

            // Bind sets only the keys present under FeatureFlags, so without that section the new
            // object keeps its defaults instead of staying null; WebhookConfig is handled the same
            // way below.
            FeatureFlagOptions = new DuendeFeatureSettings();
            configuration.Bind("FeatureFlags", FeatureFlagOptions);

            WebhookOptions = new DuendeWebhookOptions();
            configuration.Bind("WebhookConfig", WebhookOptions);
        }

        public string IdentityServerConnectionString { get; set; }

        public string OperationalConnectionString { get; set; }

        public string OperationalStoreSchemaName { get; set; }

        public string ConfigurationStoreSchemaName { get; set; }

        public string StoredProcedureSchemaPrefix { get; set; }

        public DuendeFeatureSettings FeatureFlagOptions { get; set; }

        public AdminUiSupportedTokens AdminUiTokenTypes { get; set; }

        public DuendeWebhookOptions WebhookOptions { get; set; }
    }
}
