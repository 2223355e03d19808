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
    /// The identity resource tools. Each tool delegates to IIdentityResourcesMcpToolsInternal through
    /// ExecuteMcpTool from the base class.
    /// </summary>
    [McpServerToolType]
    public class IdentityResourcesMcpTools : BaseMcpTools
    {
        /// <summary>
        /// Every tool below calls through this field, wrapped in ExecuteMcpTool.
        /// </summary>
        private readonly IIdentityResourcesMcpToolsInternal _identityResourcesMcpToolsInternal;

        /// <summary>
        /// toolInternal is stored as given, and the base constructor takes no arguments.
        /// </summary>
        public IdentityResourcesMcpTools(IIdentityResourcesMcpToolsInternal toolInternal) : base()
        {
            this._identityResourcesMcpToolsInternal = toolInternal;
        }

        /// <summary>
        /// The Title and Description texts are what MCP clients see, so editing them changes how
        /// callers are told to use each tool. ReadOnly marks the tool as changing nothing.
        /// </summary>
        [McpServerTool(Title = "Get Identity Resources", ReadOnly = true), Description("Get a list of Identity Resources, optionally filtered by name")]
        public Task<IActionResult> GetIdentityResources([Description("Optional name filter to search Identity Resources by name")] string? name = null)
        {
            return this.ExecuteMcpTool(() => this._identityResourcesMcpToolsInternal.GetIdentityResources(name));
        }

        /// <summary>
        /// The id is the database id, not the resource name used in requests.
        /// </summary>
        [McpServerTool(Title = "Get Identity Resource by Id", ReadOnly = true), Description("Get an Identity Resource by its unique database id")]
        public Task<IActionResult> GetIdentityResourceById([Description("Id")] string id)
        {
            return this.ExecuteMcpTool(() => this._identityResourcesMcpToolsInternal.GetIdentityResourceById(id));
        }

        /// <summary>
        /// No annotation flags are set, so this tool is neither read-only nor idempotent, and
        /// repeating it asks for a second resource.
        /// </summary>
        [McpServerTool(Title = "Create Identity Resource"), Description("Creates a new Identity Resource: a named group of user claims that a client can request.")]
        public Task<IActionResult> CreateIdentityResource([Description("Unique name identifier used in requests")] string name,
                                                           [Description("Display Name")] string displayName,
                                                           [Description("Description")] string description,
                                                           [Description("List of allowed claim types")] List<string> allowedClaims)
        {
            // All four values, including allowedClaims, are passed unchanged to the internal
            // create.
            return this.ExecuteMcpTool(() => this._identityResourcesMcpToolsInternal.CreateIdentityResource(name, displayName, description, allowedClaims));
        }

        /// <summary>
        /// Parameters left null are passed through unchanged, so only the settings given change.
        /// </summary>
        [McpServerTool(Title = "Update Identity Resource", Idempotent = true), Description("Only the provided settings will be updated")]
        public Task<IActionResult> UpdateIdentityResource([Description("Unique Id that identifies this Identity Resource in the database")] string id,
                                                           [Description("Unique name identifier used in requests")] string? name = null,
                                                           [Description("Display Name")] string? displayName = null,
                                                           [Description("Description")] string? description = null,
                                                           [Description("Use to change the state of the Identity Resource to enabled or disabled")] bool? enabled = default,
                                                           [Description("Whether the user must consent to this Identity Resource")] bool? required = default,
                                                           [Description("Whether the consent screen emphasizes this Identity Resource")] bool? emphasize = default,
                                                           [Description("Whether this Identity Resource is shown in the discovery document")] bool? showInDiscoveryDocument = default,
                                                           [Description("Whether this Identity Resource is reserved and can no longer be edited")] bool? nonEditable = default,
                                                           [Description("Add allowed claim types")] List<string> addAllowedClaims = default,
                                                           [Description("Remove allowed claim types")] List<string> removeAllowedClaims = default)
        {
            // The eleven values are passed by position, so their order must match the internal
            // UpdateIdentityResource parameters. The claim lists default to null when omitted.
            return this.ExecuteMcpTool(() => this._identityResourcesMcpToolsInternal.UpdateIdentityResource(id, name, displayName, description, enabled, required, emphasize, showInDiscoveryDocument, nonEditable, addAllowedClaims, removeAllowedClaims));
        }

        /// <summary>
        /// Destructive marks the tool to MCP clients as one that removes data.
        /// </summary>
        [McpServerTool(Title = "Delete Identity Resource", Destructive = true), Description("Delete an Identity Resource")]
        public Task<IActionResult> DeleteIdentityResource([Description("Id")] string id)
        {
            return this.ExecuteMcpTool(() => this._identityResourcesMcpToolsInternal.DeleteIdentityResource(id));
        }
    }
}
