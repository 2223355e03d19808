/*
 * Claim type operations for MCP tools: create, delete, list, fetch by id, read allowed values and
 * update, all returning IActionResult asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;
public interface IClaimTypesMcpToolInternal
{
    /// <summary>
    /// Only the name is required. If a caller leaves them out, required defaults to false,
    /// userEditable to true, and the allowed values to null.
    /// </summary>
    Task<IActionResult> CreateClaimType(
        string name,
        string displayName = null,
        string description = null,
        bool required = false,
        string valueType = null,
        string rule = null,
        string ruleValidationFailureDescription = null,
        bool userEditable = true,
        List<string> allowedValues = null);
    Task<IActionResult> DeleteClaimType(string id);
    Task<IActionResult> GetClaimTypes(string name = null, string sort = null);
    /// <summary>
    /// Allowed values are looked up by id and can be narrowed with an optional query and a nullable
    /// integer threshold.
    /// </summary>
    Task<IActionResult> GetClaimTypeAllowedValues(
        string id,
        string query = null,
        int? threshold = null);
    Task<IActionResult> GetClaimTypeById(string id);
    /// <summary>
    /// Unlike create, update makes required and userEditable nullable, so leaving a flag out can be
    /// told apart from setting it to false.
    /// </summary>
    Task<IActionResult> UpdateClaimType(
        string id,
        string name = null,
        string displayName = null,
        string description = null,
        bool? required = null,
        string valueType = null,
        string rule = null,
        string ruleValidationFailureDescription = null,
        bool? userEditable = null,
        List<string> allowedValues = null);
}
