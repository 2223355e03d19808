namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The console's feature switches (section "FeatureFlags"). Absent switches are off.
/// </summary>
public class FeatureSettingsOptions
{
    public bool DefaultUserValidation { get; set; }
    public bool AddUserPassword { get; set; }
    public bool EnableEnforcerAuthorization { get; set; }
    public bool EnableSharedScopes { get; set; }
    public bool EnableSessionManagement { get; set; }
    public DynamicAuthFlag? EnableDynamicAuthentication { get; set; }
    public bool EnableRoleClaims { get; set; }
    public bool EnableConfigurationPersistence { get; set; }
}
