namespace GalviZa.Manager.Api.Auditing;

/// <summary>
/// Defines a contract for recording audit events for an export of configuration data
/// </summary>
public interface IRecordExportAuditEventsService
{
    /// <summary>
    /// Record a successful export of configuration data
    /// </summary>
    void RecordSuccess();

    /// <summary>
    /// Record a failed export of configuration data
    /// </summary>
    void RecordFailure();

    /// <summary>
    /// Record a failed export of configuration data the the caller not having permission to run the operation 
    /// </summary>
    void RecordUnauthorizedFailure(string action);
}
