/*
 * Compares an import model with the current system export and returns a list of ImportResourceDto
 * entries for the import.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportFilter
    {
        List<ImportResourceDto> FilterImport(ImportExportModel import, ImportExportModel currentSystem);
    }
}
