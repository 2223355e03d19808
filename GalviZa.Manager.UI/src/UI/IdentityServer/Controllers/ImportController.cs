/*
 * Provides the two client import steps, validating a payload and then completing the import, each
 * on its own POST path with its own vendor media type. Both actions await the injected internal
 * controller and return its result unchanged. Nothing here links a completion to an earlier
 * validation, so the order is left to callers.
 */
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

public class ImportController : Controller
{
    private readonly IImportInternalController internalController;

    public ImportController(IImportInternalController internalController)
    {
        this.internalController =
            internalController ?? throw new ArgumentNullException(nameof(internalController));
    }

    /// <summary>
    /// Validate import
    /// </summary>
    [HttpPost("clients/import/validate")]
    [Consumes("application/vnd.adminui.import-clients-validation-v1+json")]
    [Produces("application/vnd.adminui.import-clients-validation-result-v1+json")]
    [ProducesResponseType(typeof(ValidateImportResultsDto), (int)200)]
    [ProducesResponseType((int)400)]
    public async Task<IActionResult> ValidateImport(
        [FromBody] ValidateImportDto validateImport
    )
    {
        return await internalController.ValidateImport(validateImport);
    }

    /// <summary>
    /// Complete import
    /// </summary>
    [HttpPost("clients/import")]
    [Consumes("application/vnd.adminui.import-clients-v1+json")]
    [ProducesResponseType((int)200)]
    [ProducesResponseType((int)400)]
    public async Task<IActionResult> CompleteImport(
        [FromBody] CompleteImportDto completeImport
    )
    {
        // Unlike validation, no Produces type is declared here, so the response format follows
        // ordinary content negotiation.
        return await internalController.CompleteImport(completeImport);
    }
}
