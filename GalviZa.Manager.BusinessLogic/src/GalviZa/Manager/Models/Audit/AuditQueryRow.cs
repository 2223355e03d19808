namespace GalviZa.Manager.Models.Audit;

public class AuditQueryRow
{
    /// <summary>
    /// Gets or sets the instant this event occurred
    /// </summary>
    public DateTime When { get; set; }
    /// <summary>
    /// Source, like Action, is initialised with null! and holds null until set.
    /// </summary>
    public string Source { get; set; } = null!;

    /// <summary>
    /// Gets or sets the action of this entry
    /// </summary>
    public string Action { get; set; } = null!;

    /// <summary>
    /// Gets or sets the Description of this entry
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Indicates whether the operation succeeded
    /// </summary>
    public bool Succeeded { get; set; }

    /// <summary>
    /// Gets or sets the actor of the event
    /// </summary>
    public AuditedSubject Subject { get; set; }

    /// <summary>
    /// Gets or sets the resource that is being acted upon
    /// </summary>
    public AuditedResource Resource { get; set; }
}
