/*
 * Pairs a resource type with the scope that protects it.
 */
namespace GalviZa.Manager.BusinessLogic.MCP.Models
{
    public class McpToolPermission
    {
        public string? ResourceType { get; set; }
        public string? ProtectingScope { get; init; }
    }
}
