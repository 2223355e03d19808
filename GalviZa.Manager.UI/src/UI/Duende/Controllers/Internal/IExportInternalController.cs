/*
 * Declares export of all clients or of clients named in one string.
 */
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IExportInternalController
{
    Task<IActionResult> ExportAllClients();
    Task<IActionResult> ExportSpecifiedClients(string clientIds);
}
