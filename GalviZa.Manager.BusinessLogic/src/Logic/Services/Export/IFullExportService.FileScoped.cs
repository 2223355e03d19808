/*
 * Builds one import/export model that covers the whole system.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public interface IFullExportService
{
    Task<ImportExportModel> ExportFullSystem();
}
