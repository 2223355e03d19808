/*
 * Maps an authorization resource and an operation (create, view, update or delete) to the scope a
 * caller of the MCP tools must hold, reading scope names from the MCP options of the admin UI
 * configuration. Each public Get*Scopes method first sorts the resource's ResourceType into one of
 * three realms through GetRealmOfResource, then returns the configured scope for that realm and
 * operation as a one-element array. Audit resources use the single audits scope for every
 * operation. User and identity-provider resources split into read, write and delete scopes, with
 * create and update sharing the write scope.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.Extensions.Options;

namespace GalviZa.Manager.UI.MCP.Services;

public class McpAuthorizationScopes: IAuthorizationScopes
{
    /// <summary>
    /// Realm keys are compared only inside this class; callers receive scope names, never these
    /// keys.
    /// </summary>
    private const string AuditsRealm = "audits";
    private const string UsersRealm = "users";
    private const string IdpRealm = "idp";

    private readonly IAdminUIConfiguration adminUiConfiguration;

    public McpAuthorizationScopes(IAdminUIConfiguration adminUiConfiguration)
    {
        // The configuration is required up front, and McpOptions is read again on each call rather
        // than stored here.
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
    }

    public string[] GetAdminScope()
    {
        throw new NotImplementedException("Admin scope is not implemented for MCP.");
    }

    public string[] GetCreateScopes(IAuthorizationResource resource)
    {
        switch (GetRealmOfResource(resource))
        {
            case AuditsRealm:
                return [adminUiConfiguration.McpOptions.ScopeAudits];
            case UsersRealm:
                return [adminUiConfiguration.McpOptions.ScopeUsersWrite];
            case IdpRealm:
                return [adminUiConfiguration.McpOptions.ScopeIdpWrite];
            default:
                throw new InvalidOperationException($"Unknown resource type {resource.ResourceType} for create operation.");
        }
    }

    public string[] GetViewScopes(IAuthorizationResource resource)
    {
        switch (GetRealmOfResource(resource))
        {
            case AuditsRealm:
                return [adminUiConfiguration.McpOptions.ScopeAudits];
            case UsersRealm:
                return [adminUiConfiguration.McpOptions.ScopeUsersRead];
            case IdpRealm:
                return [adminUiConfiguration.McpOptions.ScopeIdpRead];
            default:
                throw new InvalidOperationException($"Unknown resource type {resource.ResourceType} for view operation.");
        }
    }

    public string[] GetUpdateScopes(IAuthorizationResource resource)
    {
        switch (GetRealmOfResource(resource))
        {
            case AuditsRealm:
                return [adminUiConfiguration.McpOptions.ScopeAudits];
            case UsersRealm:
                return [adminUiConfiguration.McpOptions.ScopeUsersWrite];
            case IdpRealm:
                return [adminUiConfiguration.McpOptions.ScopeIdpWrite];
            default:
                throw new InvalidOperationException($"Unknown resource type {resource.ResourceType} for update operation.");
        }
    }

    /// <summary>
    /// Delete is the only operation with its own users and idp scopes; audits still map to the one
    /// audits scope.
    /// </summary>
    public string[] GetDeleteScopes(IAuthorizationResource resource)
    {
        switch (GetRealmOfResource(resource))
        {
            case AuditsRealm:
                return [adminUiConfiguration.McpOptions.ScopeAudits];
            case UsersRealm:
                return [adminUiConfiguration.McpOptions.ScopeUsersDelete];
            case IdpRealm:
                return [adminUiConfiguration.McpOptions.ScopeIdpDelete];
            default:
                throw new InvalidOperationException($"Unknown resource type {resource.ResourceType} for delete operation.");
        }
    }

    /// <summary>
    /// Any ResourceType not listed, including null, falls into the idp realm, so "client" gives
    /// ScopeIdpRead for view; matching is case-sensitive, so "User" also lands in idp.
    /// </summary>
    private string GetRealmOfResource(IAuthorizationResource resource)
    {
        switch(resource.ResourceType)
        {
            case "audit":
                return AuditsRealm;
            case "user":
            case "userClaim":
            case "claimType":
            case "role":
                return UsersRealm;
            default:
                return IdpRealm;
        }
    }
}
