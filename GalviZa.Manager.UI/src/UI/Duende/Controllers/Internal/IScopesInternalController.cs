/*
 * Declares scope queries: all, paged, and by id.
 */
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IScopesInternalController
{
    Task<IActionResult> GetAllScopes();
    Task<IActionResult> GetPaginated(int page = 1, int pagesize = 25, string? name = null);
    /// <summary>
    /// Related resources and clients page separately, each defaulting to page 1 of 10.
    /// </summary>
    Task<IActionResult> GetById(string id, int resourcePage = 1, int resourcePageSize = 10, int clientPage = 1, int clientPageSize = 10);
}
