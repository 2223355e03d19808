/*
 * Creates imported resources as a batch from an ImportExportModel, steered by a service import
 * configuration, and returns an ImportAuditReport.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportBatchCreator
{
    Task<ImportAuditReport> BatchCreate(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration);
}
