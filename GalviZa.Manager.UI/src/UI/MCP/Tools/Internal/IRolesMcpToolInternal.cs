/*
 * Role operations for MCP tools: create, delete, update, fetch by id or list, and add, delete or
 * edit a role's claims. Every existing role is addressed by its id.
 */
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

public interface IRolesMcpToolInternal
{
    Task<IActionResult> CreateRole(
        string name,
        string description = null);

    Task<IActionResult> DeleteRole(
        string id);

    Task<IActionResult> UpdateRole(
        string id,
        string name = null,
        string description = null);

    Task<IActionResult> GetRoleById(
        string id);

    /// <summary>
    /// By default the list is not sorted descending and does not include users, and the name filter
    /// may be null.
    /// </summary>
    Task<IActionResult> GetRoles(
        string name = null,
        bool sortDescending = false,
        bool includeUsers = false);

    Task<IActionResult> AddClaimToRole(
        string id,
        ClaimMcpDto claim);

    Task<IActionResult> DeleteClaimFromRole(
        string id,
        ClaimMcpDto claim);

    /// <summary>
    /// Editing takes both the original claim and its replacement as ClaimMcpDto values.
    /// </summary>
    Task<IActionResult> EditClaimInRole(
        string id,
        ClaimMcpDto originalClaim,
        ClaimMcpDto newClaim);
}
