using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.MCP.Mappers;
using GalviZa.Manager.BusinessLogic.MCP.Models;
using GalviZa.Manager.BusinessLogic.MCP.Services;
using GalviZa.Manager.UI.Duende.MCP.Tools;
using GalviZa.Manager.UI.Duende.MCP.Tools.Internal;
using GalviZa.Manager.UI.MCP;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Duende.MCP;

/// <summary>
/// The MCP server for Duende IdentityServer: the client, protected resource, identity resource and
/// scope tools, added to the users, roles, claim types and audit tools that AddBaseMcp brings.
/// </summary>
public static class DuendeMcpBuildExtensions
{
    /// <summary>
    /// Registers the Duende tool backends, validators and mapper as scoped services. It then gives
    /// AddBaseMcp the four Duende tool sets together with their permissions.
    /// </summary>
    public static IMcpServerBuilder AddMcpForDuende(this IServiceCollection services)
    {
        // AddAdminUI registers the configuration as an instance before it calls this.
        var adminuiConfig = (IAdminUIConfiguration)services.Last(x => x.ServiceType == typeof(IAdminUIConfiguration)).ImplementationInstance!;

        services.AddScoped<IClientsMcpToolInternal, ClientsMcpToolInternal>();
        services.AddScoped<IProtectedResourcesMcpToolsInternal, ProtectedResourcesMcpToolsInternal>();
        services.AddScoped<IIdentityResourcesMcpToolsInternal, IdentityResourcesMcpToolsInternal>();
        services.AddScoped<IScopesMcpToolsInternal, ScopesMcpToolsInternal>();
        services.AddScoped<IClientMcpValidator, ClientMcpValidator>();
        services.AddScoped<ISamlMcpValidator, SamlMcpValidator>();
        services.AddScoped<IClaimsMappingValidation, ClaimsMappingValidation>();
        services.AddScoped<IWsFedMcpValidator, WsFedMcpValidator>();
        services.AddScoped<IDuendeClientMcpMapper, DuendeClientMcpMapper>();

        // Each tool is guarded by the identity-provider scopes, and checked against an empty
        // resource of its kind.
        var toolsPermissions = new McpToolsPermissions(GetIdpResource);
        // Each tool set is read once and reused below, so the permissions and the tool list given
        // to AddBaseMcp cover the same tools.
        var clientTools = BaseMcpBuildExtensions.GetToolsForType<ClientsMcpTools>();
        var protectedResourceTools = BaseMcpBuildExtensions.GetToolsForType<ProtectedResourcesMcpTools>();
        var identityResourceTools = BaseMcpBuildExtensions.GetToolsForType<IdentityResourcesMcpTools>();
        var scopeTools = BaseMcpBuildExtensions.GetToolsForType<ScopesMcpTools>();
        toolsPermissions.AddIdpPermissionsRange(clientTools, "client", adminuiConfig.McpOptions);
        toolsPermissions.AddIdpPermissionsRange(protectedResourceTools, "protectedResource", adminuiConfig.McpOptions);
        toolsPermissions.AddIdpPermissionsRange(identityResourceTools, "identityResource", adminuiConfig.McpOptions);
        toolsPermissions.AddIdpPermissionsRange(scopeTools, "scope", adminuiConfig.McpOptions);

        // The permissions must be complete before this call, because AddBaseMcp receives them
        // together with the combined tool list.
        return services.AddBaseMcp(adminuiConfig.McpOptions, toolsPermissions,
            clientTools.Concat(protectedResourceTools).Concat(identityResourceTools).Concat(scopeTools).ToList());
    }

    /// <summary>
    /// Only the four names passed to AddIdpPermissionsRange above are handled, and any other name
    /// gives null. A new tool kind needs a case here with the same string.
    /// </summary>
    private static IAuthorizationResource GetIdpResource(string resourceType) => resourceType switch
    {
        "client" => new DuendeClient(),
        "protectedResource" => new DuendeApiResource(),
        "identityResource" => new DuendeIdentityResource(),
        "scope" => new DuendeScope(),
        _ => null
    };
}
