/*
 * Plain data types for permission metadata: in each category dictionary, a string key maps to an
 * entry holding a resource type and three optional flags, with categories such as users, roles,
 * clients and audits.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.UI.MCP.Services
{
    public class McpToolPermission
    {
        /// <summary>
        /// The null! initializer leaves this null until it is assigned, even though the type is
        /// declared non-nullable.
        /// </summary>
        public string ResourceType { get; set; } = null!;
        /// <summary>
        /// Nullable flags let an unset value stay distinct from an explicit false.
        /// </summary>
        public bool? IsReadOnly { get; set; }
        public bool? IsDestructive { get; set; }
        public bool? IsIdempotent { get; set; }
    }

    public class McpToolsPermissions
    {
        /// <summary>
        /// No dictionary here has an initializer, so each one is null until it is assigned.
        /// </summary>
        public IReadOnlyDictionary<string, McpToolPermission> Users { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> Roles { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> ClaimTypes { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> Clients { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> ProtectedResources { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> IdentityResources { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> Scopes { get; set; }
        public IReadOnlyDictionary<string, McpToolPermission> Audits { get; set; }
    }
}
