/*
 * Runs an import under a given configuration and returns an audit report; separately validates an
 * import and returns a list of ImportResourceDto entries.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportService
{
    Task<ImportAuditReport> Import(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration);

    Task<List<ImportResourceDto>> ValidateImport(ImportExportModel import);
}
