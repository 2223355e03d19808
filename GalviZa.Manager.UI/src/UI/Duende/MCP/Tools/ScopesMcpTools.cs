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
    /// The scope tools. Scopes are addressed by name; each tool delegates to IScopesMcpToolsInternal
    /// through ExecuteMcpTool from the base class.
    /// </summary>
    [McpServerToolType]
    public class ScopesMcpTools : BaseMcpTools
    {
        private readonly IScopesMcpToolsInternal _scopesMcpToolsInternal;

        public ScopesMcpTools(IScopesMcpToolsInternal toolInternal) : base()
        {
            this._scopesMcpToolsInternal = toolInternal;
        }

        [McpServerTool(Title = "Get Scopes", ReadOnly = true), Description("Get a list of Scopes, optionally filtered by name")]
        public Task<IActionResult> GetScopes([Description("Optional name filter to search Scopes by name or display name")] string? name = null)
        {
            // The call is wrapped in a lambda so ExecuteMcpTool makes it, rather than it running
            // before ExecuteMcpTool is entered. A null name is passed through as it is, giving the
            // unfiltered list.
            return this.ExecuteMcpTool(() => this._scopesMcpToolsInternal.GetScopes(name));
        }

        [McpServerTool(Title = "Get Clients by Scope", ReadOnly = true), Description("Get a page of the Clients that are allowed a Scope")]
        public Task<IActionResult> GetClientsByScope([Description("Scope name")] string name,
                                                      [Description("Page number, from 1")] int page = 1,
                                                      [Description("Page size")] int pageSize = 25)
        {
            // Page and page size are passed through unchecked. Page counts from 1, so page 2 at
            // the default size of 25 starts at the 26th client.
            return this.ExecuteMcpTool(() => this._scopesMcpToolsInternal.GetClientsByScope(name, page, pageSize));
        }

        [McpServerTool(Title = "Create Scope"), Description("Creates a new Scope on an existing Protected Resource.")]
        public Task<IActionResult> CreateScope([Description("Id of the Protected Resource that the Scope belongs to")] string protectedResourceId,
                                                [Description("Unique name identifier used in requests")] string name,
                                                [Description("Display Name")] string displayName,
                                                [Description("Description")] string description)
        {
            // The Protected Resource must already exist. Nothing here checks the id or the
            // uniqueness of the name before delegating.
            return this.ExecuteMcpTool(() => this._scopesMcpToolsInternal.CreateScope(protectedResourceId, name, displayName, description));
        }

        /// <summary>
        /// Parameters left null are passed through unchanged, so only the settings given change.
        /// </summary>
        [McpServerTool(Title = "Update Scope", Idempotent = true), Description("Only the provided settings will be updated")]
        public Task<IActionResult> UpdateScope([Description("Scope name")] string name,
                                                [Description("Display Name")] string? displayName = null,
                                                [Description("Description")] string? description = null,
                                                [Description("Whether the user must consent to this Scope")] bool? required = default,
                                                [Description("Whether this Scope is shown in the discovery document")] bool? showInDiscoveryDocument = default,
                                                [Description("Whether the consent screen emphasizes this Scope")] bool? emphasize = default,
                                                [Description("Add allowed claim types")] List<string> addAllowedClaims = default,
                                                [Description("Remove allowed claim types")] List<string> removeAllowedClaims = default)
        {
            // Null claim lists are passed on as null, not as empty lists. Both lists may be given
            // in one call.
            return this.ExecuteMcpTool(() => this._scopesMcpToolsInternal.UpdateScope(name, displayName, description, required, showInDiscoveryDocument, emphasize, addAllowedClaims, removeAllowedClaims));
        }

        [McpServerTool(Title = "Delete Scope", Destructive = true), Description("Delete a Scope")]
        public Task<IActionResult> DeleteScope([Description("Scope name")] string name)
        {
            // The tool is marked Destructive, so clients of the MCP server see it as irreversible.
            return this.ExecuteMcpTool(() => this._scopesMcpToolsInternal.DeleteScope(name));
        }
    }
}
