/*
 * Exposes create, read, update and delete operations on claim types, and lookups of their allowed
 * values, as MCP tools. Each method forwards its arguments in order to the injected internal
 * claim-types service and runs the call through ExecuteMcpTool, so failures surface to the client
 * as McpException. The attribute hints depend on the operation: reads are ReadOnly, update and
 * delete are Idempotent, and delete is also Destructive.
 */
using ModelContextProtocol.Server;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel;

namespace GalviZa.Manager.UI.MCP.Tools
{
    [McpServerToolType]
    public class ClaimTypesMcpTools : BaseMcpTools
    {
        /// <summary>
        /// This service performs every claim-type operation; it is set once in the constructor and
        /// shared by all tool calls on this instance.
        /// </summary>
        private readonly IClaimTypesMcpToolInternal _claimTypesToolInternal;
        public ClaimTypesMcpTools(IClaimTypesMcpToolInternal claimTypesToolInternal)
        {
            _claimTypesToolInternal = claimTypesToolInternal;
        }

        /// <summary>
        /// Here required and userEditable are plain bools, so omitted values are sent as false and
        /// true respectively rather than left unset. If allowedValues is not given, it stays null.
        /// </summary>
        [McpServerTool(Title = "Create claim type"), Description("Create a new claim type")]
        public async Task<IActionResult> CreateClaimType(
            [Description("Claim type name")] string name,
            [Description("Display name for the claim type")] string displayName = null,
            [Description("Description of the claim type")] string description = null,
            [Description("Whether this claim type is required")] bool required = false,
            [Description("Value type (e.g., 'string', 'int', 'boolean')")] string valueType = null,
            [Description("Validation rule for claim values")] string rule = null,
            [Description("Description shown when rule validation fails")] string ruleValidationFailureDescription = null,
            [Description("Whether users can edit this claim type")] bool userEditable = true,
            [Description("List of allowed values for this claim type")] List<string> allowedValues = null)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _claimTypesToolInternal.CreateClaimType(name, displayName, description, required, valueType, rule, ruleValidationFailureDescription, userEditable, allowedValues);
            });
        }


        /// <summary>
        /// Unlike in create, required and userEditable are nullable here. Leaving them out forwards
        /// null, which is distinct from an explicit false, as the "only pass the values"
        /// description requires.
        /// </summary>
        [McpServerTool(Title = "Update claim type", Idempotent = true), Description("Update claim type information. Only pass the values that you want to update for the claim type specified by the id.")]
        public async Task<IActionResult> UpdateClaimType(
            [Description("Claim type id")] string id,
            [Description("Claim type name")] string name = null,
            [Description("Display name for the claim type")] string displayName = null,
            [Description("Description of the claim type")] string description = null,
            [Description("Whether this claim type is required")] bool? required = null,
            [Description("Value type ('String', 'Int', 'Boolean', 'DateTime' or 'Enum')")] string valueType = null,
            [Description("Validation rule for claim values")] string rule = null,
            [Description("Description shown when rule validation fails")] string ruleValidationFailureDescription = null,
            [Description("Whether users can edit this claim type")] bool? userEditable = null,
            [Description("List of allowed values for this claim type")] List<string> allowedValues = null)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _claimTypesToolInternal.UpdateClaimType(id, name, displayName, description, required, valueType, rule, ruleValidationFailureDescription, userEditable, allowedValues);
            });
        }

        /// <summary>
        /// Idempotent and Destructive are client hints only. They declare that repeating the delete
        /// on the same id changes nothing further and that the call removes data, but nothing here
        /// enforces either.
        /// </summary>
        [McpServerTool(Title = "Delete claim type", Idempotent = true, Destructive = true), Description("Delete the claim type")]
        public async Task<IActionResult> DeleteClaimType(
             [Description("Claim type id")] string id)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _claimTypesToolInternal.DeleteClaimType(id);
            });
        }

        [McpServerTool(Title = "Get claim type by id", ReadOnly = true), Description("Get the claim type by exact id")]
        public async Task<IActionResult> GetClaimTypeById(
            [Description("Claim type id")] string id)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _claimTypesToolInternal.GetClaimTypeById(id);
            });
        }

        /// <summary>
        /// Both filters are optional and are passed on as raw strings, so sort text such as 'name
        /// desc' is interpreted by the internal service, not here.
        /// </summary>
        [McpServerTool(Title = "Get claim types", ReadOnly = true), Description("Gets a detailed list of claim types. Use this tool to search for claim types in the system.")]
        public async Task<IActionResult> GetClaimTypes(
            [Description("Filters by partial match of claim type name")] string name = null,
            [Description("Sort order (e.g., 'name', 'name desc')")] string sort = null)
        {
            return await ExecuteMcpTool(async () =>
            {
                return await _claimTypesToolInternal.GetClaimTypes(name, sort);
            });
        }

        /// <summary>
        /// If threshold is left out, null is forwarded rather than a number.
        /// </summary>
        [McpServerTool(Title = "Get claim type allowed values", ReadOnly = true), Description("Get the allowed values for a specific claim type")]
        public async Task<IActionResult> GetClaimTypeAllowedValues(
            [Description("Claim type id")] string id,
            [Description("Query to filter allowed values")] string query = null,
            [Description("Threshold for limiting results")] int? threshold = null)
        {
            // The task is returned from a non-async lambda, but ExecuteMcpTool still invokes and
            // awaits it inside its try, so failures are wrapped the same way.
            return await ExecuteMcpTool(() => _claimTypesToolInternal.GetClaimTypeAllowedValues(id, query, threshold));
        }
    }
}
