/*
 * Identifies the resource an audit entry acted on by type, name and identifier.
 */
namespace GalviZa.Manager.Models.Audit;

public class AuditedResource
{
    public string Type { get; set; } = null!;
    public string? Name { get; set; } = null!;
    public string? Identifier { get; set; }
}
