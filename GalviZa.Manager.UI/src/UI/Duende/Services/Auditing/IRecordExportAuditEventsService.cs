namespace GalviZa.Manager.UI.Duende.Services.Auditing;

/// <summary>
/// Export failures are recorded without an action name, but unauthorized ones carry one.
/// </summary>
public interface IRecordExportAuditEventsService
{
    // Record a successful export
    void RecordSuccess();

    // Record a failed export 
    void RecordFailure();

    // Record an unauthorized export
    void RecordUnauthorizedFailure(string action);
}
