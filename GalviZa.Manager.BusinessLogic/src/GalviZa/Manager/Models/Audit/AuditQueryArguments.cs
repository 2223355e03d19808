/*
 * Filter, paging and sort options for an audit query; every field except BySubject is nullable,
 * and BySubject defaults to true.
 */
namespace GalviZa.Manager.Models.Audit;

public class AuditQueryArguments
{
    public bool BySubject { get; set; } = true;
    public string? From { get; set; }
    public string? To { get; set; }
    public int? Page { get; set; }
    public int? PageSize { get; set; }
    public string? Sort { get; set; }
    public string? Subject { get; set; }
    public string? Source { get; set; }
    public string? AuditAction { get; set; }
    public string? Resource { get; set; }
    public string? ResourceType { get; set; }
    public bool? Success { get; set; }
}
