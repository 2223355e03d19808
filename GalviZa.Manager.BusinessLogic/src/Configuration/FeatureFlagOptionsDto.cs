namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The feature switches as the UI configuration endpoint reports them.
/// </summary>
public class FeatureFlagOptionsDto
{
    public bool AddUserPassword { get; set; }
    public bool DefaultUserValidation { get; set; }
    public bool EnforcerAuthorizationEnabled { get; set; }
    public bool EnableSharedScopes { get; set; }
    public bool SessionManagementEnabled { get; set; }
    public DynamicAuthFlag? DynamicAuthenticationFlag { get; set; }
    public bool EnableRoleClaims { get; set; }
}
