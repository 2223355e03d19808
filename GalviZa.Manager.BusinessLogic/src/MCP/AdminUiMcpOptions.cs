/*
 * Holds the settings for an MCP server endpoint: its title, instructions, route path and a base
 * scope name. Every scope property is built from ScopeName on each read, so changing ScopeName
 * renames all eight scopes together.
 */
namespace GalviZa.Manager.BusinessLogic.MCP
{
    public class AdminUiMcpOptions
    {
        public string Title { get; set; } = "AdminUI MCP Server API";
        /// <summary>
        /// A format string: {0} is the console's URL, {1} the authority's.
        /// </summary>
        public string? Instructions { get; set; } = "Manages the AdminUI console at {0} (users, roles, claim types, clients, resources and audit); tokens come from the authority at {1}.";
        public string RoutePath { get; set; } = "/mcp";
        public string ScopeName { get; set; } = "admin_mcp";

        /// <summary>
        /// With the default ScopeName "admin_mcp" this gives "admin_mcp_access", and ScopeUsersRead
        /// gives "admin_mcp_users.read".
        /// </summary>
        public string ScopeAccess => $"{ScopeName}_access";
        public string ScopeUsersRead => $"{ScopeName}_users.read";
        public string ScopeUsersWrite => $"{ScopeName}_users.write";
        public string ScopeUsersDelete => $"{ScopeName}_users.delete";
        public string ScopeIdpRead => $"{ScopeName}_idp.read";
        public string ScopeIdpWrite => $"{ScopeName}_idp.write";
        public string ScopeIdpDelete => $"{ScopeName}_idp.delete";
        public string ScopeAudits => $"{ScopeName}_audits";
    }
}
