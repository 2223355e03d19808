using System.Globalization;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.BusinessLogic.MCP;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The settings every platform shares, read from configuration under the same keys as AdminUISettings,
/// or set one by one (the parameterless constructor and the AddAdminUI options callback).
/// </summary>
public class AdminUISharedSettings : IAdminUISharedSettings
{
    /// <summary>
    /// Null when the parameterless constructor is used, and GetCertificateBytes then throws the
    /// not-found exception for every name.
    /// </summary>
    private readonly IConfiguration configuration;

    /// <summary>
    /// Reads no configuration: string settings stay null rather than empty, while the property
    /// initialisers still supply the policy, token, data protection and MCP instances.
    /// </summary>
    public AdminUISharedSettings()
    {
    }

    public AdminUISharedSettings(IConfiguration configuration)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        // A missing key gives Builtin, but a value that does not convert to the enum throws
        // instead of falling back.
        IdentityType = configuration.GetValue("IdentityType", IdentityType.Builtin);
        DatabaseConnectionFactoryType = configuration.GetValue("DatabaseConnectionFactoryType", DatabaseConnectionFactoryType.Default);
        DbProvider = configuration.GetValue("DbProvider", string.Empty);
        IdentityConnectionString = configuration.GetValue("IdentityConnectionString", string.Empty);

        AuthorityUrl = configuration.GetValue("AuthorityUrl", string.Empty);
        // The key is "UiUrl", not the property name.
        UIUrl = configuration.GetValue("UiUrl", string.Empty);
        AdminUIClientId = configuration.TryGetValue("AdminUIClientId", "admin_ui");
        AdminUIClientSecret = configuration.GetValue("AdminUIClientSecret", string.Empty);
        AdminUICustomScopeName = configuration.TryGetValue("AdminUICustomScopeName", "admin_api");
        AdminUIProfileCustomScopeName = configuration.TryGetValue("AdminUIProfileCustomScopeName", "admin_ui_profile");

        // The default is null so that an absent key can be told apart and sent to the current UI
        // culture.
        string auditRecordsCulture = configuration.GetValue<string>("AuditRecordsCulture", null);
        // An unknown culture name falls back to the current UI culture instead of stopping
        // startup.
        try
        {
            // The culture is captured once here, so later changes to the thread's UI culture do
            // not reach audit records.
            AuditRecordsCulture = auditRecordsCulture == null ? CultureInfo.CurrentUICulture : new CultureInfo(auditRecordsCulture);
        }
        catch (CultureNotFoundException)
        {
            AuditRecordsCulture = CultureInfo.CurrentUICulture;
        }
        AuditReadActions = configuration.GetValue("AuditReadActions", true);

        RequireHttpsMetadata = configuration.GetValue("RequireHttpsMetadata", true);
        LicenseKey = configuration.GetValue("LicenseKey", string.Empty);
        // Without a default, an absent key gives false.
        DisableBootstrap = configuration.GetValue<bool>("DisableBootstrap");
        ServeUi = configuration.GetValue("ServeUi", true);
        DisableUiHttpsCheck = configuration.GetValue<bool>("DisableUiHttpsCheck");
        ConsentToStarterMode = configuration.GetValue<bool>("ConsentToStarterMode");

        // The property initialisers have already run, so these instances exist; an absent section
        // leaves their defaults unchanged.
        configuration.Bind("PasswordPolicy", PasswordPolicy);
        configuration.Bind("UsernamePolicy", UsernamePolicy);
        configuration.Bind("ReferenceTokens", ReferenceTokenOptions);
        configuration.Bind("DataProtection", DataProtectionOptions);
        configuration.Bind("McpOptions", McpOptions);
    }

    public IdentityType IdentityType { get; set; }
    public DatabaseConnectionFactoryType DatabaseConnectionFactoryType { get; set; }
    public string DbProvider { get; set; }
    public string IdentityConnectionString { get; set; }
    public string? AuditRecordsConnectionString { get; set; }
    [Obsolete("Not used. Moved to database. We cannot remove as it breaks migrations until such time as we move to dapper migrations")]
    public string? DataProtectionConnectionString { get; set; }
    public string AuthorityUrl { get; set; }
    public string UIUrl { get; set; }
    public string AdminUIClientId { get; set; }
    public string AdminUIClientSecret { get; set; }
    public string AdminUICustomScopeName { get; set; }
    public string AdminUIProfileCustomScopeName { get; set; }
    public bool RequireHttpsMetadata { get; set; }
    public string LicenseKey { get; set; }
    public bool DisableBootstrap { get; set; }
    public bool ServeUi { get; set; }
    public bool DisableUiHttpsCheck { get; set; }
    public PasswordPolicyOptions PasswordPolicy { get; set; } = new();
    public UsernamePolicyOptions UsernamePolicy { get; set; } = new();
    public ReferenceTokenOptions ReferenceTokenOptions { get; set; } = new();
    public DataProtectionOptions DataProtectionOptions { get; set; } = new();
    public bool ConsentToStarterMode { get; set; }
    public CultureInfo AuditRecordsCulture { get; set; } = CultureInfo.CurrentUICulture;
    public bool AuditReadActions { get; set; } = true;
    public AdminUiMcpOptions McpOptions { get; set; } = new();

    /// <summary>
    /// The named configuration value, Base64-decoded; a missing key throws.
    /// </summary>
    public byte[] GetCertificateBytes(string certificateName) =>
        Convert.FromBase64String(configuration?[certificateName] ??
                                 throw new AdminUiConfigurationCertNotfoundException(certificateName));
}
