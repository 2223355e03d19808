/*
 * Exposes create, read, update and delete operations on protected resources (API resources) as
 * Model Context Protocol tools. Each public method forwards its arguments unchanged to an injected
 * internal service and wraps that call in the base class's ExecuteMcpTool, which turns it into the
 * IActionResult returned to the client. The attribute flags (ReadOnly, Idempotent, Destructive)
 * are hints that tell MCP clients how risky each tool is.
 */
using GalviZa.Manager.UI.Duende.MCP.Tools.Internal;
using GalviZa.Manager.UI.MCP.Tools;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.Duende.MCP.Tools
{
    /// <summary>
    /// McpServerToolType lets the MCP server's tool discovery find the McpServerTool methods
    /// declared in this class.
    /// </summary>
    [McpServerToolType]
    public class ProtectedResourcesMcpTools : BaseMcpTools
    {
        /// <summary>
        /// Holds the service that does the real work; it is assigned once in the constructor and
        /// never changed, so every tool call goes to the same instance.
        /// </summary>
        private readonly IProtectedResourcesMcpToolsInternal _protectedResourcesMcpToolsInternal;

        public ProtectedResourcesMcpTools(IProtectedResourcesMcpToolsInternal toolInternal) : base()
        {
            this._protectedResourcesMcpToolsInternal = toolInternal;
        }

        /// <summary>
        /// ReadOnly tells clients this tool changes nothing. When name is left null, no filter is
        /// passed on, and the internal service decides what a missing filter returns.
        /// </summary>
        [McpServerTool(Title = "Get Protected Resources", ReadOnly = true), Description("Get a list of Protected Resources, optionally filtered by name")]
        public Task<IActionResult> GetProtectedResources([Description("Optional name filter to search Protected Resources by name")] string? name = null)
        {
            // The lambda defers the internal call, so ExecuteMcpTool decides when it runs and how
            // its result is wrapped.
            return this.ExecuteMcpTool(() => this._protectedResourcesMcpToolsInternal.GetProtectedResources(name));
        }

        [McpServerTool(Title = "Get Protected Resource by Id", ReadOnly = true), Description("Get a Protected Resource by its unique database id")]
        public Task<IActionResult> GetProtectedResourceById([Description("Id")] string id)
        {
            return this.ExecuteMcpTool(() => this._protectedResourcesMcpToolsInternal.GetProtectedResourceById(id));
        }

        /// <summary>
        /// With no ReadOnly or Idempotent hint, clients should expect that repeating this call may
        /// create a second resource. allowedClaims may be omitted and is passed on as null.
        /// </summary>
        [McpServerTool(Title = "Create Protected Resource"), Description("Creates a new Protected Resource (API Resource).")]
        public Task<IActionResult> CreateProtectedResource([Description("Unique name identifier used in requests")] string name,
                                                            [Description("Display Name")] string displayName,
                                                            [Description("Description")] string description,
                                                            [Description("List of allowed claim types")] List<string>? allowedClaims = null)
        {
            return this.ExecuteMcpTool(() => this._protectedResourcesMcpToolsInternal.CreateProtectedResource(name, displayName, description, allowedClaims));
        }

        /// <summary>
        /// Idempotent holds because omitted values stay null and are left unchanged. For that
        /// reason enabled and requireResourceIndicator are nullable, so "not given" is distinct
        /// from false.
        /// </summary>
        [McpServerTool(Title = "Update Protected Resource", Idempotent = true), Description("Only the provided settings will be updated")]
        public Task<IActionResult> UpdateProtectedResource([Description("Unique Id that identifies this Protected Resource in the database")] string id,
                                                            [Description("Unique name identifier used in requests")] string? name = null,
                                                            [Description("Display Name")] string? displayName = null,
                                                            [Description("Description")] string? description = null,
                                                            [Description("Use to change the state of the Protected Resource to enabled or disabled")] bool? enabled = default,
                                                            [Description("Whether to require resource indicator in requests")] bool? requireResourceIndicator = default,
                                                            [Description("Add allowed claim types")] List<string> addAllowedClaims = default,
                                                            [Description("Remove allowed claim types")] List<string> removeAllowedClaims = default,
                                                            [Description("Add scopes to this Protected Resource")] List<string> addScopes = default,
                                                            [Description("Remove scopes from this Protected Resource")] List<string> removeScopes = default)
                                                            
        {
            // All ten arguments are passed by position, so their order must match the internal
            // UpdateProtectedResource signature exactly.
            return this.ExecuteMcpTool(() => this._protectedResourcesMcpToolsInternal.UpdateProtectedResource(id, name, displayName, description, enabled, requireResourceIndicator, addAllowedClaims, removeAllowedClaims, addScopes, removeScopes));
        }

        /// <summary>
        /// Destructive warns clients that this call permanently removes the resource identified by
        /// id.
        /// </summary>
        [McpServerTool(Title = "Delete Protected Resource", Destructive = true), Description("Delete a Protected Resource")]
        public Task<IActionResult> DeleteProtectedResource([Description("Id")] string id)
        {
            return this.ExecuteMcpTool(() => this._protectedResourcesMcpToolsInternal.DeleteProtectedResource(id));
        }
    }
}
