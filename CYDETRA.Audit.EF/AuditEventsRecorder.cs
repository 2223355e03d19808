using System.Globalization;
using CYDETRA.Audit;

namespace CYDETRA.Audit.EF;

/// <summary>
/// Writes each audit event as one row of the <see cref="AuditDatabaseContext"/> as soon as it is
/// recorded. Its members are those of the console's record-audit-events service, so that service
/// can be this class with the signed-in user as its actor.
/// </summary>
public class AuditEventsRecorder
{
    private readonly AuditDatabaseContext context;
    private readonly string source;
    private readonly ResourceActor actor;
    private readonly Func<string, string> findText;
    private readonly IFormatProvider culture;

    /// <param name="source">The application the events come from, e.g. "AdminUI".</param>
    /// <param name="actor">Who the events are recorded for.</param>
    /// <param name="findText">Gives the text for a description key, or null for a key it doesn't
    /// know; without it, a text is stored formatted and a key with its arguments.</param>
    /// <param name="culture">Formats the description arguments; the invariant culture if null.</param>
    public AuditEventsRecorder(AuditDatabaseContext context, string source, ResourceActor actor,
        Func<string, string> findText = null, IFormatProvider culture = null)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        this.actor = actor ?? throw new ArgumentNullException(nameof(actor));
        this.findText = findText;
        this.culture = culture ?? CultureInfo.InvariantCulture;
    }

    public void RecordSuccess(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description)
        => Record(action, resourceType, resourceIdentifier, resourceName, description, true);

    public void RecordFailure(string action, string resourceType)
        => RecordFailure(action, resourceType, null, null);

    public void RecordFailure(string action, string resourceType, string resourceIdentifier, string resourceName)
        => RecordFailure(action, resourceType, resourceIdentifier, resourceName, new FormattedString("FailureUnknown", GetResourceActor().DisplayName));

    /// <summary>
    /// Kept apart from other failures by its description key, "FailureUnauthorized".
    /// </summary>
    public void RecordUnauthorizedFailure(string action, string resourceType, string resourceIdentifier, string resourceName)
        => RecordFailure(action, resourceType, resourceIdentifier, resourceName, new FormattedString("FailureUnauthorized", GetResourceActor().DisplayName));

    public void RecordFailure(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description)
        => Record(action, resourceType, resourceIdentifier, resourceName, description, false);

    public virtual ResourceActor GetResourceActor() => actor;

    private void Record(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description, bool succeeded)
    {
        var subject = GetResourceActor();
        context.AuditEntries.Add(new AuditEntry
        {
            When = DateTime.UtcNow,
            Source = source,
            SubjectType = subject.Type,
            SubjectIdentifier = subject.Identifier,
            SubjectName = subject.DisplayName,
            Action = action,
            ResourceType = resourceType,
            ResourceIdentifier = resourceIdentifier,
            ResourceName = resourceName,
            Description = description?.ToString(findText, culture),
            Succeeded = succeeded
        });
        context.SaveChanges();
    }
}
