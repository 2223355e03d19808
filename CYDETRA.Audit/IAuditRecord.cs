namespace CYDETRA.Audit;

/// <summary>
/// One recorded audit event as a query returns it.
/// </summary>
public interface IAuditRecord
{
    /// <summary>
    /// When the event was recorded, in UTC.
    /// </summary>
    DateTime When { get; }

    /// <summary>
    /// The application that recorded the event.
    /// </summary>
    string Source { get; }

    ResourceActor Subject { get; }

    string Action { get; }

    AuditableResource Resource { get; }

    string Description { get; }

    bool Succeeded { get; }
}
