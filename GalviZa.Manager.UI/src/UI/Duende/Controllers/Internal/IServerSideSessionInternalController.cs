/*
 * Declares listing and deletion of server-side sessions by id.
 */
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IServerSideSessionInternalController
{
    /// <summary>
    /// created and expires are strings; paging is nullable and filterExpired defaults to false.
    /// </summary>
    Task<IActionResult> Get(
        string? query,
        string? created,
        string? expires,
        string? sort,
        int? page = null,
        int? pageSize = null,
        bool filterExpired = false);

    Task<IActionResult> Delete(string id);
}
