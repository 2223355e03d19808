/*
 * Offers two POST endpoints that export clients, either all of them or a chosen set. Both await
 * the injected export internal controller and return its result unchanged, and with no class-level
 * route the paths are used as written.
 */
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

public class ExportController : ControllerBase
{
    /// <summary>
    /// Holds the injected export internal controller that both actions call.
    /// </summary>
    private IExportInternalController abp;

    public ExportController(IExportInternalController internalController)
    {
        abp = internalController;
    }

    /// <summary>
    /// Export all clients
    /// </summary>
    [HttpPost("clients/export")]
    [Consumes(
        "application/vnd.adminui.export-clients-all-v3+json",
        "application/x-www-form-urlencoded"
    )]
    [Produces("application/vnd.adminui.export-clients-v3+json")]
    [ProducesResponseType((int)200)]
    public async Task<IActionResult> ExportAllClients()
    {
        return await abp.ExportAllClients();
    }

    /// <summary>
    /// Export specified clients
    /// </summary>
    [HttpPost("clients/export/specified")]
    [Consumes(
        "application/vnd.adminui.export-specified-clients-v3+json",
        "application/x-www-form-urlencoded"
    )]
    [Produces("application/vnd.adminui.export-clients-v3+json")]
    [ProducesResponseType((int)200)]
    [ProducesResponseType((int)400)]
    public async Task<IActionResult> ExportSpecifiedClients([FromForm] string clientIds)
    {
        // clientIds arrives as one form field string and is passed on unparsed.
        return await abp.ExportSpecifiedClients(clientIds);
    }
}
