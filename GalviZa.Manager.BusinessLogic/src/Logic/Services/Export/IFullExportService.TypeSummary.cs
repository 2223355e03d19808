/*
 * Produces a single ImportExportModel covering the full system, asynchronously.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IFullExportService
{
    Task<ImportExportModel> ExportFullSystem();
}
