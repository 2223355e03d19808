/*
 * Exports the whole system in one call as an ImportExportModel.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public interface IFullExportService
    {
        Task<ImportExportModel> ExportFullSystem();
    }
}
