/*
 * Chooses the scope mapper for the current HTTP request: a request whose path ends with the
 * configured MCP route path gets the MCP variant, and every other request gets the API variant. A
 * new mapper is built on each call, and both share the same configuration object.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.MCP.Services;

namespace GalviZa.Manager.Authorization;

public class AuthorizationScopesFactory : IAuthorizationScopesFactory
{
    private readonly IAdminUIConfiguration adminUiConfiguration;

    private readonly IHttpContextAccessor httpContextAccessor;

    public AuthorizationScopesFactory(
        IAdminUIConfiguration adminUiConfiguration,
        IHttpContextAccessor httpContextAccessor)
    {
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    public IAuthorizationScopes GetScopesService()
    {
        // With no HTTP context the path is empty, so any non-empty route fails the EndsWith test
        // and the API scopes are used.
        var path = this.httpContextAccessor?.HttpContext?.Request.Path.Value ?? string.Empty;
        // McpOptions and its RoutePath are expected to be set; the null-forgiving operators only
        // silence the compiler.
        if (path.EndsWith(this.adminUiConfiguration.McpOptions!.RoutePath!))
        {
            return new McpAuthorizationScopes(this.adminUiConfiguration);
        }

        return new ApiAuthorizationScopes(this.adminUiConfiguration);
    }
}
