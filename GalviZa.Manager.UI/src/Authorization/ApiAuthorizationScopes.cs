/*
 * Maps each kind of access on a resource to the scope names a caller must hold, all derived from
 * one configured custom scope name. View accepts two scopes while create, update and delete accept
 * only the plain name, and the resource argument is never consulted.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;

using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.Authorization;

public class ApiAuthorizationScopes : IAuthorizationScopes
{
    private readonly IAdminUIConfiguration adminUiConfiguration;

    public ApiAuthorizationScopes(IAdminUIConfiguration adminUiConfiguration)
    {
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
    }

    public string[] GetAdminScope()
    {
        return new[] { this.adminUiConfiguration.AdminUICustomScopeName };
    }

    public string[] GetViewScopes(IAuthorizationResource resource)
    {
        // A configured name "admin_api" gives view scopes "admin_api" and "admin_api_readonly", so
        // a read-only caller can view but not change anything.
        return new[] { this.adminUiConfiguration.AdminUICustomScopeName, this.adminUiConfiguration.AdminUICustomScopeName + "_readonly" };
    }

    public string[] GetCreateScopes(IAuthorizationResource resource)
    {
        return GetAdminScope();
    }

    public string[] GetUpdateScopes(IAuthorizationResource resource)
    {
        return GetAdminScope();
    }

    public string[] GetDeleteScopes(IAuthorizationResource resource)
    {
        return GetAdminScope();
    }
}
