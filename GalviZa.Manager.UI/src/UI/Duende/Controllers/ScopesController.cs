using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers;

/// <summary>
/// Resolves to "/Scopes", taken from the class name minus the "Controller" suffix.
/// </summary>
[Route("[controller]")]
public class ScopesController : ControllerBase
{
    private readonly IScopesInternalController internalController;

    public ScopesController(IScopesInternalController internalController)
    {
        // Fails at construction rather than on the first request when no service is registered.
        this.internalController = internalController ?? throw new System.ArgumentNullException(nameof(internalController));
    }

    /// <summary>
    /// Gets a list of all scopes.
    /// </summary>
    /// <returns>A list of all scopes.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(List<GalviZa.Manager.Models.ScopesLightWeightDto>), 200)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetAllScopes()
    {
        return await internalController.GetAllScopes();
    }

    /// <summary>
    /// Gets a paginated list of scopes.
    /// </summary>
    /// <param name="page">The page number.</param>
    /// <param name="pagesize">The page size.</param>
    /// <returns>A list of scopes.</returns>
    [HttpGet("getPaginated")]
    [ProducesResponseType(typeof(List<GalviZa.Manager.Models.ScopesLightWeightDto>), 200)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetPaginated([FromQuery] int page = 1, int pagesize = 25, string? name = null)
    {
        return await internalController.GetPaginated(page, pagesize, name);
    }

    /// <summary>
    /// Gets a scope by id.
    /// </summary>
    /// <param name="id">The scope id.</param>
    /// <returns>A scope.</returns>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(GalviZa.Manager.Models.ScopesLightWeightDto), 200)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetById([FromRoute] string id,
                                             [FromQuery] int resourcePage = 1,
                                             [FromQuery] int resourcePageSize = 10,
                                             [FromQuery] int clientPage = 1,
                                             [FromQuery] int clientPageSize = 10)
    {
        // Resource and client lists page independently, so each pair of arguments moves only its
        // own list.
        return await internalController.GetById(id, resourcePage, resourcePageSize, clientPage, clientPageSize);
    }
}
