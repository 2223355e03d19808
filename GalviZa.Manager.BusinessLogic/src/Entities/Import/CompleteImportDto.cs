using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Entities.Import;

/// <summary>
/// Used to pass the result of the 4.x validation back to ui
///
/// The ui will pass the ImportConfiguration back on inital Import
/// </summary>
public class CompleteImportDto
{
    /// <summary>
    /// The import payload itself.
    /// </summary>
    public ImportExportModel Import { get; set; }
    public ImportConfiguration ImportConfig { get; set; }
}
