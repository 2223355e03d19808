/*
 * Declares asynchronous create, update, list, lookup and delete operations for identity resources,
 * each yielding an IActionResult.
 */
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

public interface IIdentityResourcesMcpToolsInternal
{
    Task<IActionResult> CreateIdentityResource(
        string name,
        string displayName,
        string description,
        List<string> allowedClaims);

    /// <summary>
    /// Every argument after id is optional. The nullable bools let an omitted flag differ from
    /// false, and allowed claims change through separate add and remove lists rather than a
    /// replacement list.
    /// </summary>
    Task<IActionResult> UpdateIdentityResource(
        string id,
        string? name = null,
        string? displayName = null,
        string? description = null,
        bool? enabled = null,
        bool? required = null,
        bool? emphasize = null,
        bool? showInDiscoveryDocument = null,
        bool? nonEditable = null,
        List<string>? addAllowedClaims = null,
        List<string>? removeAllowedClaims = null);

    Task<IActionResult> GetIdentityResources(string name);
    Task<IActionResult> GetIdentityResourceById(string id);
    Task<IActionResult> DeleteIdentityResource(string id);
}
