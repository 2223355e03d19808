/*
 * Builds the Admin UI settings once from an IConfiguration. The constructor reads the flat keys,
 * applies defaults, resolves the audit culture and binds five option sections, and the get-only
 * properties then expose that snapshot. Some values are derived from others read earlier, so the
 * order of assignments in the constructor matters. The configuration is also kept so
 * GetCertificateBytes can read a named base64 certificate value on demand, at each call.
 */
using System.Globalization;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.BusinessLogic.Configuration;

public class AdminUISettings : AdminUIOptions, IAdminUISettings
{
    private readonly IConfiguration _configuration;

    /// <summary>
    /// A value that cannot be converted to the requested type makes GetValue throw, so construction
    /// fails instead of falling back to the default. Later changes to the configuration do not
    /// reach these properties; only GetCertificateBytes reads the configuration again.
    /// </summary>
    public AdminUISettings(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));

        // A missing key yields an empty string rather than null, so these non-nullable properties
        // are always set.
        DbProvider = configuration.GetValue<string>("DbProvider", string.Empty);
        IdentityConnectionString = configuration.GetValue<string>("IdentityConnectionString", string.Empty);
        IdentityServerConnectionString = configuration.GetValue<string>("IdentityServerConnectionString", string.Empty);

        // These three use the TryGetValue extension with IdentityServerConnectionString as the
        // second argument, so that property must be assigned above before these lines run.
        OperationalConnectionString = configuration.TryGetValue("OperationalConnectionString", IdentityServerConnectionString);
        AuditRecordsConnectionString = configuration.TryGetValue("AuditRecordsConnectionString", IdentityServerConnectionString);
        DataProtectionConnectionString = configuration.TryGetValue("DataProtectionConnectionString", IdentityServerConnectionString);

        StoredProcedureSchemaPrefix = configuration.TryGetValue("StoredProcedureSchemaPrefix", "dbo");

        OperationalStoreSchemaName = configuration.GetValue<string>("OperationalStoreSchemaName", string.Empty);
        ConfigurationStoreSchemaName = configuration.GetValue<string>("ConfigurationStoreSchemaName", string.Empty);

        AuthorityUrl = configuration.GetValue<string>("AuthorityUrl", string.Empty);
        // Configuration keys are case-insensitive, so a setting named "UiUrl" or "UIUrl" matches
        // either way.
        UIUrl = configuration.GetValue<string>("UiUrl", string.Empty);

        AdminUIClientId = configuration.TryGetValue("AdminUIClientId", "admin_ui");
        AdminUICustomScopeName = configuration.TryGetValue("AdminUICustomScopeName", "admin_api");

        AdminUIProfileCustomScopeName = configuration.TryGetValue("AdminUIProfileCustomScopeName", "admin_ui_profile");

        AdminUIClientSecret = configuration.GetValue<string>("AdminUIClientSecret", string.Empty);
        WebhookClientId = configuration.GetValue<string>("WebhookClientId", string.Empty);
        WebhookClientSecret = configuration.GetValue<string>("WebhookClientSecret", string.Empty);

        #pragma warning disable CS0618
        ClientId = configuration.GetValue<string>("ClientId", WebhookClientId);
        ClientSecret = configuration.GetValue<string>("ClientSecret",  WebhookClientSecret);
        #pragma warning restore CS0618

        // The key is "AdminUIJwtTypes", not the property name; when it is absent, All is used.
        AdminUiTokenTypes = configuration.GetValue<AdminUiSupportedTokens>("AdminUIJwtTypes", AdminUiSupportedTokens.All);

        string? auditRecordsCultureString = configuration.GetValue<string>("AuditRecordsCulture", null);
        try
        {
            // A null setting means the current UI culture, captured here at construction. A name
            // that new CultureInfo rejects throws CultureNotFoundException and reaches the catch
            // below, which uses the same fallback.
            AuditRecordsCulture = auditRecordsCultureString == null ? CultureInfo.CurrentUICulture : new CultureInfo(auditRecordsCultureString);
        }
        catch (CultureNotFoundException)
        {
            // Don't fall over unnecessarily if we're running in a culture which doesn't have the ISO language code set
            AuditRecordsCulture = CultureInfo.CurrentUICulture;
        }

        // AuditReadActions, RequireHttpsMetadata and ServeUi default to true when their keys are
        // missing; DisableBootstrap below defaults to false.
        AuditReadActions = configuration.GetValue<bool>("AuditReadActions", true);

        RequireHttpsMetadata = configuration.GetValue<bool>("RequireHttpsMetadata", true);

        PasswordResetEndpoint = configuration.GetValue<string>("PasswordResetEndpoint", string.Empty);
        ResetMFAEndpoint = configuration.GetValue<string>("ResetMFAEndpoint", string.Empty);
        RegistrationConfirmationEndpoint = configuration.GetValue<string>("RegistrationConfirmationEndpoint", string.Empty);

        LicenseKey = configuration.GetValue<string>("LicenseKey", string.Empty);

        DisableBootstrap = configuration.GetValue<bool>("DisableBootstrap");

        ServeUi = configuration.GetValue<bool>("ServeUi", true);

        // Each options object starts with its own defaults, and Bind then overwrites only the
        // properties found under its section, so a missing section leaves the defaults in place.
        // The section names "ReferenceTokens" and "FeatureFlags" differ from the property names.
        PasswordPolicy = new PasswordPolicyOptions();
        UsernamePolicy = new UsernamePolicyOptions();
        ReferenceTokenOptions = new ReferenceTokenOptions();
        FeatureFlagOptions = new FeatureFlagOptions();
        DataProtectionOptions = new DataProtectionOptions();

        configuration.Bind("PasswordPolicy", PasswordPolicy);
        configuration.Bind("UsernamePolicy", UsernamePolicy);
        configuration.Bind("ReferenceTokens", ReferenceTokenOptions);
        configuration.Bind("FeatureFlags", FeatureFlagOptions);
        configuration.Bind("DataProtection", DataProtectionOptions);

        // Kept for GetCertificateBytes, which reads keys after construction.
        _configuration = configuration;
    }

    public string DbProvider { get; }
    public string IdentityConnectionString { get; }
    public string IdentityServerConnectionString { get; }
    public string? OperationalConnectionString { get; }
    public string DataProtectionConnectionString { get; }
    public string? AuditRecordsConnectionString { get; }
    public string StoredProcedureSchemaPrefix { get; }
    public string OperationalStoreSchemaName { get; }
    public string ConfigurationStoreSchemaName { get; }

    public string AuthorityUrl { get; }

    public string UIUrl { get; }
    public string AdminUIClientId { get; }
    public string AdminUICustomScopeName { get; }
    public string AdminUIProfileCustomScopeName { get; }
    public string AdminUIClientSecret { get; }
    public string WebhookClientId { get; }
    public string WebhookClientSecret { get; }
    [Obsolete("Renamed to WebhookClientId")]
    public string ClientId { get; }
    [Obsolete("Renamed to WebhookClientSecret")]
    public string ClientSecret { get; }
    public AdminUiSupportedTokens AdminUiTokenTypes { get; }

    public CultureInfo AuditRecordsCulture { get; }
    public bool AuditReadActions { get; }

    public bool RequireHttpsMetadata { get; }

    public string PasswordResetEndpoint { get; }
    public string RegistrationConfirmationEndpoint { get; }
    public string ResetMFAEndpoint { get; }
    public string LicenseKey { get; }
    public bool DisableBootstrap { get; }

    public bool ServeUi { get; }

    public PasswordPolicyOptions PasswordPolicy { get; }
    public UsernamePolicyOptions UsernamePolicy { get; }
    public ReferenceTokenOptions ReferenceTokenOptions { get; }
    public FeatureFlagOptions FeatureFlagOptions { get; }
    public DataProtectionOptions DataProtectionOptions { get; }

    /// <summary>
    /// Looks the name up as a raw configuration key, where a colon path such as "Certs:Signing"
    /// reaches a nested value, and base64-decodes it. A missing key throws
    /// AdminUiConfigurationCertNotfoundException naming the certificate, and a value that is not
    /// base64 makes Convert throw FormatException.
    /// </summary>
    public byte[] GetCertificateBytes(string certificateName) =>
        Convert.FromBase64String(_configuration[certificateName] ??
                                 throw new AdminUiConfigurationCertNotfoundException(certificateName));
}
