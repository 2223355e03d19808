/*
 * Exposes role management as MCP tools: creating, reading, updating and deleting roles, plus
 * adding, removing and replacing claims on a role. The claim operations take ClaimMcpDto arguments
 * that clients supply as structured objects. Every method forwards its arguments unchanged to the
 * injected internal roles service through ExecuteMcpTool, which turns failures into McpException.
 */
using ModelContextProtocol.Server;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

namespace GalviZa.Manager.UI.MCP.Tools
{
    [McpServerToolType]
    public class RolesMcpTools : BaseMcpTools
    {
        /// <summary>
        /// This injected service carries out all role and role-claim operations; the class holds no
        /// other state.
        /// </summary>
        private readonly IRolesMcpToolInternal _rolesToolInternal;
        public RolesMcpTools(IRolesMcpToolInternal rolesToolInternal)
        {
            _rolesToolInternal = rolesToolInternal;
        }

        [McpServerTool(Title = "Create role"), Description("Create a new role")]
        public async Task<IActionResult> CreateRole(
            [Description("Role name")] string name,
            [Description("Role description")] string description = null)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.CreateRole(name, description);
            });
        }


        /// <summary>
        /// Both name and description default to null, so a caller changing only the description can
        /// omit name. The internal service then receives null for anything not passed.
        /// </summary>
        [McpServerTool(Title = "Update role", Idempotent = true), Description("Update role information. Only pass the values that you want to update for the role specified by the id.")]
        public async Task<IActionResult> UpdateRole(
           [Description("Role id")] string id,
           [Description("Role name")] string name = null,
           [Description("Role description")] string description = null)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.UpdateRole(id, name, description);
            });
        }

        [McpServerTool(Title = "Delete role", Idempotent = true, Destructive = true), Description("Delete the role")]
        public async Task<IActionResult> DeleteRole(
             [Description("Role id")] string id)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.DeleteRole(id);
            });
        }

        [McpServerTool(Title = "Get role by id", ReadOnly = true), Description("Get the role by exact id")]
        public async Task<IActionResult> GetRoleById(
            [Description("Role id")] string id)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.GetRoleById(id);
            });
        }

        /// <summary>
        /// Both flags default to false, so an omitted call asks for ascending order without
        /// assigned users. The name filter is a partial match, handed on as given.
        /// </summary>
        [McpServerTool(Title = "Get roles", ReadOnly = true), Description("Gets a list of roles. Use this tool to search for roles in the system.")]
        public async Task<IActionResult> GetRoles(
            [Description("Filters by partial match of role name")] string name = null,
            [Description("Sort descending. By default is ascending.")] bool sortDescending = false,
            [Description("Include the users assigned to each role")] bool includeUsers = false)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.GetRoles(name, sortDescending, includeUsers);
            });
        }

        /// <summary>
        /// The role is chosen by id and the claim arrives as a whole ClaimMcpDto. This tool carries
        /// neither an Idempotent nor a Destructive hint.
        /// </summary>
        [McpServerTool(Title = "Add claim to role"), Description("Add a claim to a role")]
        public async Task<IActionResult> AddClaimToRole(
            [Description("Role id")] string id,
            [Description("Claim to add to the role")] ClaimMcpDto claim)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.AddClaimToRole(id, claim);
            });
        }

        /// <summary>
        /// This tool is marked Destructive but not Idempotent, so clients are not told that
        /// repeating the removal is harmless.
        /// </summary>
        [McpServerTool(Title = "Delete claim from role", Destructive = true), Description("Remove a claim from a role")]
        public async Task<IActionResult> DeleteClaimFromRole(
            [Description("Role id")] string id,
            [Description("Claim to remove from the role")] ClaimMcpDto claim)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.DeleteClaimFromRole(id, claim);
            });
        }

        /// <summary>
        /// This tool needs the existing claim and its replacement together. Their order,
        /// originalClaim then newClaim, is kept in the forwarded call, and swapping them would
        /// replace the wrong claim.
        /// </summary>
        [McpServerTool(Title = "Edit claim in role", Destructive = true), Description("Edit a claim in a role by replacing the original claim with a new one")]
        public async Task<IActionResult> EditClaimInRole(
            [Description("Role id")] string id,
            [Description("Original claim to be replaced")] ClaimMcpDto originalClaim,
            [Description("New claim to replace the original")] ClaimMcpDto newClaim)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _rolesToolInternal.EditClaimInRole(id, originalClaim, newClaim);
            });
        }

    }
}
