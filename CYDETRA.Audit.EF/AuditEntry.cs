using CYDETRA.Audit;

namespace CYDETRA.Audit.EF;

/// <summary>
/// One row of the AuditEntries table: the subject and resource are kept in flat columns. Only
/// the source, action and resource type are always known.
/// </summary>
public class AuditEntry : IAuditRecord
{
    public long Id { get; set; }

    public DateTime When { get; set; }

    public string Source { get; set; }

    public string? SubjectType { get; set; }

    public string? SubjectIdentifier { get; set; }

    public string? SubjectName { get; set; }

    public string Action { get; set; }

    public string ResourceType { get; set; }

    public string? ResourceIdentifier { get; set; }

    public string? ResourceName { get; set; }

    public string? Description { get; set; }

    public bool Succeeded { get; set; }

    // Providers that keep no time zone (SQLite, MySQL, SQL Server) give the value back unmarked.
    DateTime IAuditRecord.When => DateTime.SpecifyKind(When, DateTimeKind.Utc);

    ResourceActor IAuditRecord.Subject => new(SubjectType, SubjectIdentifier, SubjectName);

    AuditableResource IAuditRecord.Resource => new(ResourceType, ResourceIdentifier, ResourceName);
}
