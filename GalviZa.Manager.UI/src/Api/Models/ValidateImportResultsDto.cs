/*
 * Wraps a list of import resource DTOs as one validation result.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.Api.Models
{
    public class ValidateImportResultsDto
    {
        public List<ImportResourceDto> ImportResources { get; set; }
    }
}
