/*
 * Holds the admin UI's resolved configuration: the constructor copies database, identity, URL,
 * client, policy and audit values from a shared settings source and migration values from a
 * migration settings source, while the remaining init-only members come from derived classes or
 * object initializers. Webhook endpoints and credentials are not stored but computed on each read
 * from WebhookOptions. Certificate lookups are passed to the shared settings object kept in a
 * field. Validate checks required values in a fixed order and throws InvalidConfigurationException
 * on the first failure, so it reflects the values present when it is called, including later
 * writes through the settable properties.
 */
using System.Globalization;
using GalviZa.Manager.BusinessLogic.Configuration.Migrations;
using GalviZa.Manager.BusinessLogic.Configuration.Options;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;

namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// This class is shared between the internal admin UI configuration and the migration configuration.
/// </summary>
internal abstract class AdminUIConfigurationShared : IAdminUIConfiguration
{
    /// <summary>
    /// Defaults to All until a caller sets it; the constructor does not read it from either
    /// settings source.
    /// </summary>
    public MigrationType MigrationToExecute { get; set; } = MigrationType.All;

    /// <summary>
    /// Kept after construction only so GetCertificateBytes can delegate to it; every other setting
    /// is copied into properties.
    /// </summary>
    private readonly IAdminUISharedSettings settings;

    protected AdminUIConfigurationShared(IAdminUISharedSettings settings, IAdminUIMigrationSettings migrationSettings)
    {
        // Settings is checked before migration settings, so a call with both null reports
        // settings; nothing is copied until both are known to be non-null.
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));

        ArgumentNullException.ThrowIfNull(migrationSettings, nameof(migrationSettings));

        // Migration values go into settable properties, so AdminUISetConfiguration can overwrite
        // them after construction.
        this.MigrationDbProvider = migrationSettings.MigrationDbProvider;
        this.MigrationConnectionString = migrationSettings.MigrationConnectionString;
        this.MigrationToRun = migrationSettings.MigrationToRun;
        this.TakeControlOfMigrations = migrationSettings.TakeControlOfMigrations;
        this.TimeOutLengthInSeconds = migrationSettings.TimeOutLengthInSeconds;

        this.DatabaseConnectionFactoryType = settings.DatabaseConnectionFactoryType;
        this.DbProvider = settings.DbProvider;
        this.IdentityConnectionString = settings.IdentityConnectionString;
        this.DataProtectionConnectionString = settings.DataProtectionConnectionString;
        this.AuditRecordsConnectionString = settings.AuditRecordsConnectionString;

        this.IdentityType = settings.IdentityType;
        this.AuthorityUrl = settings.AuthorityUrl;
        this.UIUrl = settings.UIUrl;
        this.AdminUIClientId = settings.AdminUIClientId;
        this.AdminUIClientSecret = settings.AdminUIClientSecret;
        this.AdminUICustomScopeName = settings.AdminUICustomScopeName;
        this.AdminUIProfileCustomScopeName = settings.AdminUIProfileCustomScopeName;
        this.RequireHttpsMetadata = settings.RequireHttpsMetadata;
        this.LicenseKey = settings.LicenseKey;
        this.DisableBootstrap = settings.DisableBootstrap;
        this.ServeUi = settings.ServeUi;
        this.DisableUiHttpsCheck = settings.DisableUiHttpsCheck;
        this.PasswordPolicy = settings.PasswordPolicy;
        this.UsernamePolicy = settings.UsernamePolicy;
        this.ReferenceTokenOptions = settings.ReferenceTokenOptions;
        this.DataProtectionOptions = settings.DataProtectionOptions;
        this.AuditReadActions = settings.AuditReadActions;
        this.AuditRecordsCulture = settings.AuditRecordsCulture;
        this.McpOptions = settings.McpOptions;
    }

    public IdentityType IdentityType { get; set; }
    public DatabaseConnectionFactoryType DatabaseConnectionFactoryType { get; set; }
    public bool UsingAdminUiPackage { get; set; }
    public SupportedIdentityPlatforms IdentityPlatform { get; set; }


    public string DbProvider { get; }
    public string IdentityConnectionString { get; }
    /// <summary>
    /// Init-only strings such as this one are not copied in the constructor and stay null unless a
    /// derived class or object initializer sets them.
    /// </summary>
    public string IdentityServerConnectionString { get; init; }
    public string OperationalConnectionString { get; init; }
    public string OpenIddictConnectionString { get; init; }
    public string AuditRecordsConnectionString { get; init; }


    public string DataProtectionConnectionString { get; }

    public string StoredProcedureSchemaPrefix { get; init; }

    public string OperationalStoreSchemaName { get; init; }

    public string ConfigurationStoreSchemaName { get; init; }



    public string MigrationDbProvider { get; set; }

    public string MigrationConnectionString { get; set; }


    public string AuthorityUrl { get; }

    public string UIUrl { get; }

    public string AdminUIClientId { get; }

    public string AdminUIClientSecret { get; }
    public string AdminUICustomScopeName { get; }
    public string AdminUIProfileCustomScopeName { get; }

    public CultureInfo AuditRecordsCulture { get; init; }
    public bool AuditReadActions { get; init; }

    public bool RequireHttpsMetadata { get; }
    /// <summary>
    /// LicenseKey and DisableBootstrap are settable so AdminUISetConfiguration can replace the
    /// values copied from settings.
    /// </summary>
    public string LicenseKey { get; set; }
    public bool DisableBootstrap { get; set; }
    public bool ServeUi { get; }
    public bool DisableUiHttpsCheck { get; }

    public PasswordPolicyOptions PasswordPolicy { get; }
    public UsernamePolicyOptions UsernamePolicy { get; }
    public ReferenceTokenOptions ReferenceTokenOptions { get; }
    public AdminUiSupportedTokens AdminUiTokenTypes { get; init; }
    public FeatureSettingsOptions FeatureFlagOptions { get; init; }
    public DataProtectionOptions DataProtectionOptions { get; }

    public string MigrationToRun { get; set; }
    public bool TakeControlOfMigrations { get; set; }
    public int TimeOutLengthInSeconds { get; set; }
    public AccessPolicyOption[] CustomAccessPolicies { get; init; }

    public WebhookOptions WebhookOptions { get; init; }

    // The older single settings, read from where WebhookOptions keeps them.
    public string WebhookClientId => WebhookOptions?.ClientId;
    public string WebhookClientSecret => WebhookOptions?.ClientSecret;
    /// <summary>
    /// ClientId and ClientSecret are plain aliases of the webhook credentials, so both pairs always
    /// return the same values.
    /// </summary>
    public string ClientId => WebhookClientId;
    public string ClientSecret => WebhookClientSecret;
    /// <summary>
    /// Each endpoint is looked up by its WebhookNames key at read time; if Webhooks has no
    /// PasswordReset entry, PasswordResetEndpoint is null while the other two may still return
    /// URLs.
    /// </summary>
    public string PasswordResetEndpoint => WebhookUrl(WebhookNames.PasswordReset);
    public string RegistrationConfirmationEndpoint => WebhookUrl(WebhookNames.UserRegistration);
    public string ResetMFAEndpoint => WebhookUrl(WebhookNames.MfaReset);

    /// <summary>
    /// Yields null when WebhookOptions is null, when its Webhooks dictionary is null, when the name
    /// has no entry, or when the entry itself is null; otherwise the entry's Url.
    /// </summary>
    private string WebhookUrl(WebhookNames name) =>
        WebhookOptions?.Webhooks != null && WebhookOptions.Webhooks.TryGetValue(name, out var webhook) ? webhook?.Url : null;

    public bool ConsentToStarterMode { get; init; }

    public CultureInfo[] SupportedLanguages { get; init; }

    public string[] CustomGrantTypes { get; init; }

    public MCP.AdminUiMcpOptions McpOptions { get; init; }

    /// <summary>
    /// The lookup is done entirely by the shared settings object held in the field; nothing here
    /// caches the bytes.
    /// </summary>
    public byte[] GetCertificateBytes(string certificateName)
    {
        return settings.GetCertificateBytes(certificateName);
    }

    /// <summary>
    /// Checks run in this order and stop at the first failure, so correcting one value can surface
    /// the next error on a later call; migration and webhook settings are not checked here.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(DbProvider))
        {
            throw new InvalidConfigurationException(
                $"{nameof(DbProvider)} cannot be null or empty");
        }

        // The match is exact and case-sensitive against the enum member names, so "SqlServer"
        // passes while "sqlserver" throws.
        if (!new[] { nameof(SupportedDbProviders.MySql), nameof(SupportedDbProviders.PostgreSql), nameof(SupportedDbProviders.SqlServer), nameof(SupportedDbProviders.Sqlite) }
            .Contains(DbProvider))
        {
            throw new InvalidConfigurationException(
                $"Invalid {nameof(DbProvider)}, must be one of the following values: {nameof(SupportedDbProviders.MySql)}, {nameof(SupportedDbProviders.PostgreSql)}, {nameof(SupportedDbProviders.SqlServer)}, {nameof(SupportedDbProviders.Sqlite)}");
        }

        // The identity connection string is required only when the factory type is Default and the
        // identity type is Builtin; with any other combination an empty value passes.
        if (DatabaseConnectionFactoryType == DatabaseConnectionFactoryType.Default &&
            IdentityType == IdentityType.Builtin &&
            string.IsNullOrWhiteSpace(IdentityConnectionString))
        {
            throw new InvalidConfigurationException(
                $"{nameof(IdentityConnectionString)} cannot be null or empty");
        }

        if (string.IsNullOrWhiteSpace(AuthorityUrl))
        {
            throw new InvalidConfigurationException(
                $"{nameof(AuthorityUrl)} cannot be null or empty");
        }

        if (string.IsNullOrWhiteSpace(UIUrl))
        {
            throw new InvalidConfigurationException(
                $"{nameof(UIUrl)} cannot be null or empty");
        }

        if (string.IsNullOrWhiteSpace(LicenseKey))
        {
            throw new InvalidConfigurationException(
                $"{nameof(LicenseKey)} cannot be null or empty");
        }

        // The secret matters only when reference tokens are enabled; with UseReferenceTokens false
        // an empty secret is accepted.
        if (ReferenceTokenOptions.UseReferenceTokens && string.IsNullOrWhiteSpace(ReferenceTokenOptions.Secret))
        {
            throw new InvalidConfigurationException(
                $"{nameof(ReferenceTokenOptions.Secret)} cannot be null or empty if {nameof(ReferenceTokenOptions.UseReferenceTokens)} is set to true");
        }

        // These two use IsNullOrEmpty, so a whitespace-only client secret or id passes, unlike the
        // earlier checks; the secret is checked first, so with both empty the secret is reported.
        if (string.IsNullOrEmpty(AdminUIClientSecret))
        {
            throw new InvalidConfigurationException($"{nameof(AdminUIClientSecret)} cannot be null or empty");
        }

        if (string.IsNullOrEmpty(AdminUIClientId))
        {
            throw new InvalidConfigurationException($"{nameof(AdminUIClientId)} cannot be null or empty");
        }
    }
}
