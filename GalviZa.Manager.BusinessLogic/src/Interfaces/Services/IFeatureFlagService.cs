using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

/// <summary>
/// The console's feature switches, as the UI configuration and the services that depend on them read them.
/// </summary>
public interface IFeatureFlagService
{
    bool IsDefaultUserValidationEnabled();
    bool IsAddUserPasswordEnabled();
    bool IsEnforcerAuthorizationEnabled();
    bool IsSharedScopesEnabled();
    bool IsSessionManagementEnabled();
    DynamicAuthFlag? GetDynamicAuthenticationFlag();
    bool AreRoleClaimsEnabled();
}
