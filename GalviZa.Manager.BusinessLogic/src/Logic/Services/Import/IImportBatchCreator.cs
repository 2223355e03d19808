/*
 * Creates the resources of an import model as one batch, following a ServiceImportConfiguration,
 * and returns an ImportAuditReport.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportBatchCreator
    {
        Task<ImportAuditReport> BatchCreate(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration);
    }
}
