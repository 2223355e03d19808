using System.Globalization;

namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Read-only view of settings resolved at startup; implementations supply fallbacks for optional
/// connection strings.
/// </summary>
public interface IAdminUISettings : IAdminUIOptions
{
    public string DbProvider { get; }
    public string IdentityConnectionString { get; }
    public string IdentityServerConnectionString { get; }
    /// <summary>
    /// Nullable because implementations may fall back to another connection string or leave it
    /// unset.
    /// </summary>
    public string? OperationalConnectionString { get; }
    public string? AuditRecordsConnectionString { get; }
    public string DataProtectionConnectionString { get; }
    /// <summary>
    /// Schema prefix used when building stored procedure names.
    /// </summary>
    public string StoredProcedureSchemaPrefix { get; }
    public string OperationalStoreSchemaName { get; }
    public string ConfigurationStoreSchemaName { get; }

    public string AuthorityUrl { get; }
    public string UIUrl { get; }
    public string AdminUIClientId { get; }
    public string AdminUIClientSecret { get; }
    public string AdminUICustomScopeName { get; }
    public string AdminUIProfileCustomScopeName { get; }
    public string WebhookClientId { get; }
    public string WebhookClientSecret { get; }
    /// <summary>
    /// Kept for compatibility; new code should use WebhookClientId.
    /// </summary>
    [Obsolete("Renamed to WebhookClientId")]
    public string ClientId { get; }
    /// <summary>
    /// Kept for compatibility; new code should use WebhookClientSecret.
    /// </summary>
    [Obsolete("Renamed to WebhookClientSecret")]
    public string ClientSecret { get; }

    /// <summary>
    /// A comma-separated list of token types supported by Admin UI
    /// User could select one of the previously specified values:
    /// 1. Isolated - Admin UI Token is completely different from IDP Token
    /// 2. Mixture  - Admin UI Token is the same as IDP Token, however it only has limited scope
    /// 3. All      - Admin UI will take whatever token it receives (Only for certain situations)
    /// </summary>
    public AdminUiSupportedTokens AdminUiTokenTypes { get; }

    /// <summary>
    /// This affects how audit records are processed. The audit records daemon builds
    /// a string out of each audit record column, applying formatting as indicated in the record configuration
    /// and formatting (see Cydetra Audit DaemonAppSettings.AuditFileFormatting). This value
    /// dictates the culture that is used during the formatting process (TimestampFormat and
    /// the DaemonAppSetting AuditFileFormatDateHourFormat and AuditFileFormatHourFormat)
    ///
    /// Use any string that is acceptable to new CultureInfo(...)
    ///
    /// This setting does not affect how records are presented in the Admin UI because
    /// Blazor WebAssembly uses the culture set in the browser.
    /// </summary>
    public CultureInfo AuditRecordsCulture { get; }

    /// <summary>
    /// Determines whether the Admin UI API will audit read actions, meaning whether
    /// it will generate Admin UI audit records when records are fetched.
    /// </summary>
    public bool AuditReadActions { get; }

    /// <summary>
    /// This setting is passed to the UseOpenIdConnect configuration in the Admin UI API's startup.
    /// </summary>
    public bool RequireHttpsMetadata { get; }

    /// <summary>
    /// The endpoint to be used for password reset by the UI
    /// </summary>
    public string PasswordResetEndpoint { get; }

    /// <summary>
    /// The endpoint to be used for registration confirmation by the UI
    /// </summary>
    public string RegistrationConfirmationEndpoint { get; }

    /// <summary>
    /// The endpoint to be used for MFA reset by the UI
    /// </summary>
    public string ResetMFAEndpoint { get; }

    /// <summary>
    /// The GalviZa licence key.
    /// </summary>
    public string LicenseKey { get; }

    /// <summary>
    /// Set to true to disable bootstrap functionality. Default is false.
    /// <br/>
    /// <warn>
    /// Disabling bootstrap functionality stops automatic creation of
    /// database tables if they do not already exist. You should only disable bootstrapping after all the tables
    /// exist in the database, for example after you've run the configuration, operational and audit migration scripts.
    /// </warn>
    /// </summary>
    public bool DisableBootstrap { get; }

    /// <summary>
    /// Set to false to disable serving of Admin UI from this API instance
    /// </summary>
    public bool ServeUi { get; }

    /// <summary>
    /// Bound from the PasswordPolicy section; properties absent from configuration keep their
    /// defaults.
    /// </summary>
    public PasswordPolicyOptions PasswordPolicy { get; }

    /// <summary>
    /// These option objects are always instantiated, so callers can read them without null checks
    /// even when their sections are missing.
    /// </summary>
    public UsernamePolicyOptions UsernamePolicy { get; }
    public ReferenceTokenOptions ReferenceTokenOptions { get; }
    public FeatureFlagOptions FeatureFlagOptions { get; }
    public DataProtectionOptions DataProtectionOptions { get; }

    /// <summary>
    /// Returns the decoded bytes of the Base64 value stored under the given configuration key;
    /// fails when the key is absent.
    /// </summary>
    byte[] GetCertificateBytes(string certificateName);
}
