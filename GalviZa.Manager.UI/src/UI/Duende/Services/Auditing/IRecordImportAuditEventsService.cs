using GalviZa.Manager.BusinessLogic.Logic.Services.Import;

namespace GalviZa.Manager.UI.Duende.Services.Auditing;

/// <summary>
/// Import audits split validation success from a completed import; only the completed import
/// carries an audit report.
/// </summary>
public interface IRecordImportAuditEventsService
{
    // Record an import failure (e.g. validation failure)
    void RecordFailure(string action);

    // Record an unauthorized failure 
    void RecordUnauthorizedFailure(string action);

    // Record a successful import validation
    void RecordImportValidationSuccess();

    // Record a successful complete import
    void RecordCompleteImportSuccess(ImportAuditReport importReport);
}
