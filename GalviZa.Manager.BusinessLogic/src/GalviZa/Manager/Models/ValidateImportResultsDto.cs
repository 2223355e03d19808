/*
 * Returns the list of resources found when an import is validated.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.Models
{
    public class ValidateImportResultsDto
    {
        public List<ImportResourceDto> ImportResources { get; set; }
    }
}
