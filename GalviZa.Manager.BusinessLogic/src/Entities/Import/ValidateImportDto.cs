/*
 * Wraps the ImportExportModel to be checked in one property.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Entities.Import
{
    public class ValidateImportDto
    {
        public ImportExportModel Import { get; set; }
    }

}
