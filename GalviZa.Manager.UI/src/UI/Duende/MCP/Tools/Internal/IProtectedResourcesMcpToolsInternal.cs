/*
 * Declares asynchronous create, update, list, lookup and delete operations for protected
 * resources, each yielding an IActionResult.
 */
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

public interface IProtectedResourcesMcpToolsInternal
{
    /// <summary>
    /// Claims and secrets are optional at creation, unlike identity resources, where allowedClaims
    /// is required.
    /// </summary>
    Task<IActionResult> CreateProtectedResource(
        string name,
        string displayName,
        string description,
        List<string>? allowedClaims = null,
        List<string>? secrets = null);

    /// <summary>
    /// Claims and scopes change through add and remove lists, but secrets take a single list with
    /// no add or remove pair.
    /// </summary>
    Task<IActionResult> UpdateProtectedResource(
        string id,
        string? name = null,
        string? displayName = null,
        string? description = null,
        bool? enabled = null,
        bool? requireResourceIndicator = null,
        List<string>? addAllowedClaims = null,
        List<string>? removeAllowedClaims = null,
        List<string>? addScopes = null,
        List<string>? removeScopes = null,
        List<string>? secrets = null);

    Task<IActionResult> GetProtectedResources(string name);
    Task<IActionResult> GetProtectedResourceById(string id);
    Task<IActionResult> DeleteProtectedResource(string id);
}
