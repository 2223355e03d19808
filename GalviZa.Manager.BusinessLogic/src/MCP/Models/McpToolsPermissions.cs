/*
 * Holds a table keyed by MCP tool name that records the scope guarding each tool and the name of
 * the resource type it acts on. Registration methods fill the table from lists of server tools and
 * take the scopes from the options object. Lookup methods then read entries back by name.
 * GetResourceType turns a stored name into an authorization resource object and passes any name
 * outside its fixed set to the function given at construction.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.MCP;
using GalviZa.Manager.Models.Audit;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.BusinessLogic.MCP.Models;

public class McpToolsPermissions
{
    /// <summary>
    /// Resolves resource type names that the fixed cases in GetResourceType do not handle. The
    /// constructor rejects null.
    /// </summary>
    private System.Func<string, IAuthorizationResource> GetIdpResourceType { get; }

    /// <summary>
    /// Keyed by tool name, so registering a name again replaces its earlier entry.
    /// </summary>
    private Dictionary<string, McpToolPermission> Permissions { get; } = new();

    public McpToolsPermissions(System.Func<string, IAuthorizationResource> getIdpResourceType)
    {
        GetIdpResourceType = getIdpResourceType ?? throw new System.ArgumentNullException(nameof(getIdpResourceType));
    }

    public void AddUsersPermissionsRange(List<McpServerTool> toolsList, string resourceType, AdminUiMcpOptions mcpOptions)
    {
        foreach (McpServerTool tool in toolsList)
        {
            // ReadOnlyHint is checked first, then DestructiveHint selects the delete scope, and
            // otherwise the write scope is used. A tool with both hints true gets the read scope,
            // and a tool with no annotations gets the write scope.
            Permissions[tool.ProtocolTool.Name] = new McpToolPermission()
            {
                ProtectingScope = (tool.ProtocolTool.Annotations?.ReadOnlyHint ?? false ?
                    mcpOptions.ScopeUsersRead :
                    (tool.ProtocolTool.Annotations?.DestructiveHint ?? false ? mcpOptions.ScopeUsersDelete : mcpOptions.ScopeUsersWrite)),
                ResourceType = resourceType
            };
        }
    }
    public void AddIdpPermissionsRange(List<McpServerTool> toolsList, string resourceType, AdminUiMcpOptions mcpOptions)
    {
        foreach (McpServerTool tool in toolsList)
        {
            // Uses the same scope choice as the user tools, drawn from the Idp scopes.
            Permissions[tool.ProtocolTool.Name] = new McpToolPermission()
            {
                ProtectingScope = (tool.ProtocolTool.Annotations?.ReadOnlyHint ?? false ?
                    mcpOptions.ScopeIdpRead :
                    (tool.ProtocolTool.Annotations?.DestructiveHint ?? false ? mcpOptions.ScopeIdpDelete : mcpOptions.ScopeIdpWrite)),
                ResourceType = resourceType
            };
        }
    }

    public void AddAuditPermissionsRange(List<McpServerTool> toolsList, AdminUiMcpOptions mcpOptions)
    {
        foreach (McpServerTool tool in toolsList)
        {
            // Every audit tool gets the single audit scope, whatever its hints.
            Permissions[tool.ProtocolTool.Name] = new McpToolPermission()
            {
                ResourceType = "audit",
                ProtectingScope = mcpOptions.ScopeAudits,
            };
        }
    }

    public McpToolPermission? Get(string toolName)
    {
        if (Permissions.TryGetValue(toolName, out McpToolPermission? tool))
        {
            return tool;
        }
        return null;
    }
    /// <summary>
    /// Unlike Get, an unknown name yields an empty string rather than null, and GetResourceTypeName
    /// does the same.
    /// </summary>
    public string GetScope(string toolName)
    {
        if (Permissions.TryGetValue(toolName, out McpToolPermission? tool))
        {
            return tool.ProtectingScope;
        }
        return string.Empty;
    }

    public string GetResourceTypeName(string toolName)
    {
        if (Permissions.TryGetValue(toolName, out McpToolPermission? tool))
        {
            return tool.ResourceType;
        }
        return string.Empty;
    }

    public IAuthorizationResource? GetResourceType(string toolName)
    {
        Permissions.TryGetValue(toolName, out McpToolPermission? tool);
        if (tool == null)
        {
            return null;
        }
        // Each call builds a new resource object. For example, a stored type of "role" yields a
        // new Role, while any unmatched name goes to GetIdpResourceType.
        IAuthorizationResource authResource = tool.ResourceType switch
        {
            "user" => new User(),
            "role" => new Role(),
            "claimType" => new ClaimType(),
            "audit" => new AuditAsAuthResource(""),
            _ => GetIdpResourceType(tool.ResourceType)
        };
        return authResource;
    }


}
