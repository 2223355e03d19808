/*
 * Declares the two import actions, validation and completion, each taking its own DTO.
 */
using Microsoft.AspNetCore.Mvc;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IImportInternalController
{
    Task<IActionResult> ValidateImport(ValidateImportDto validateImport);
    Task<IActionResult> CompleteImport(CompleteImportDto completeImport);
}
