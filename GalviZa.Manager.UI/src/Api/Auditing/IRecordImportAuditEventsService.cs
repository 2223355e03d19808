using GalviZa.Manager.BusinessLogic.Logic.Services.Import;

namespace GalviZa.Manager.Api.Auditing;

/// <summary>
/// Audit contract for configuration imports, separating validation-only success from a completed
/// import that carries its report.
/// </summary>
public interface IRecordImportAuditEventsService
{
    /// <summary>
    /// Record recieving an import payload and we were unable to action it
    /// </summary>
    void RecordFailure(string action);

    /// <summary>
    /// Record an import request where the caller did not have permission to run the operation
    /// </summary>
    void RecordUnauthorizedFailure(string action);

    /// <summary>
    /// Record a successful validation of a config import payload
    /// </summary>
    void RecordImportValidationSuccess();

    /// <summary>
    /// Record a successful import of configuration items
    /// </summary>
    void RecordCompleteImportSuccess(ImportAuditReport importReport);
}
