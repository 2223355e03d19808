/*
 * Entry point for imports. ValidateImport returns a list of ImportResourceDto entries for an
 * import model. Import applies the model under a ServiceImportConfiguration and returns an
 * ImportAuditReport.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportService
    {
        Task<ImportAuditReport> Import(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration);

        Task<List<ImportResourceDto>> ValidateImport(ImportExportModel import);

    }
}
