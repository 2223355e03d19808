/*
 * Declares scope operations: a scope is created under a protected resource id, but it is updated,
 * deleted and looked up by name.
 */
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

public interface IScopesMcpToolsInternal
{
    Task<IActionResult> CreateScope(
        string protectedResourceId,
        string name,
        string displayName,
        string description);

    Task<IActionResult> UpdateScope(
        string name,
        string? displayName = null,
        string? description = null,
        bool? required = null,
        bool? showInDiscoveryDocument = null,
        bool? emphasize = null,
        List<string>? addAllowedClaims = null,
        List<string>? removeAllowedClaims = null);

    Task<IActionResult> GetScopes(string? name = null);
    /// <summary>
    /// Unlike GetClients, this paging has defaults: page 1 with 25 per page.
    /// </summary>
    Task<IActionResult> GetClientsByScope(string name, int page = 1, int pageSize = 25);
    Task<IActionResult> DeleteScope(string name);
}
