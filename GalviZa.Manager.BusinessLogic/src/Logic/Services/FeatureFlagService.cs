/*
 * Exposes the admin UI feature flags by reading FeatureFlagOptions from the injected configuration
 * on every call, so each answer reflects what that object holds at the time; nothing is cached
 * here. The dynamic authentication flag is nullable, unlike the boolean flags.
 */
using System;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class FeatureFlagService : IFeatureFlagService
{
    private readonly IAdminUIConfiguration configuration;

    public FeatureFlagService(IAdminUIConfiguration configuration)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public bool IsDefaultUserValidationEnabled()
    {
        return this.configuration.FeatureFlagOptions.DefaultUserValidation;
    }

    public bool IsAddUserPasswordEnabled()
    {
        return this.configuration.FeatureFlagOptions.AddUserPassword;
    }

    public bool IsEnforcerAuthorizationEnabled()
    {
        return this.configuration.FeatureFlagOptions.EnableEnforcerAuthorization;
    }

    public bool IsSharedScopesEnabled()
    {
        return this.configuration.FeatureFlagOptions.EnableSharedScopes;
    }

    public bool IsSessionManagementEnabled()
    {
        return this.configuration.FeatureFlagOptions.EnableSessionManagement;
    }

    /// <summary>
    /// Passed through as it is, null included, so callers decide what an absent value means.
    /// </summary>
    public DynamicAuthFlag? GetDynamicAuthenticationFlag()
    {
        return this.configuration.FeatureFlagOptions.EnableDynamicAuthentication;
    }

    public bool AreRoleClaimsEnabled()
    {
        return this.configuration.FeatureFlagOptions.EnableRoleClaims;
    }
}
