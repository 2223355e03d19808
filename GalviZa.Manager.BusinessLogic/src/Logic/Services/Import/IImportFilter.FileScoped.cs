/*
 * Filters an import against the current system's export and yields a list of ImportResourceDto
 * entries.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportFilter
{
    List<ImportResourceDto> FilterImport(ImportExportModel import, ImportExportModel currentSystem);
}
