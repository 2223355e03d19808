/*
 * Wraps the read-only scope queries of IScopesInternalController: all scopes, a paged list, and
 * one scope with paged resources and clients. [NonController] keeps MVC from discovering the
 * class, so its Route and Http attributes register no endpoints. Each method only awaits the
 * internal controller and returns its result.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

[Route("[controller]")]
// Another generation: its routes are served by GalviZa.Manager.UI.Duende.Controllers.ScopesController.
[NonController]
public class ScopesController : ControllerBase
{
    private readonly IScopesInternalController internalController;

    public ScopesController(IScopesInternalController internalController)
    {
        this.internalController =
            internalController ?? throw new ArgumentNullException(nameof(internalController));
    }

    /// <summary>
    /// Get all scopes with their protected resources and clients
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<ScopesLightWeightDto>), (int)200)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetAllScopes()
    {
        return await internalController.GetAllScopes();
    }

    /// <summary>
    /// Get a paginated list of scopes
    /// </summary>
    [HttpGet("getPaginated")]
    [ProducesResponseType(typeof(List<ScopesLightWeightDto>), (int)200)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetPaginated(
        [FromQuery] int page = 1,
        int pagesize = 25,
        string name = null
    )
    {
        // page 1, pagesize 25 and a null name apply when omitted, and all three are forwarded
        // unchecked.
        return await internalController.GetPaginated(page, pagesize, name);
    }

    /// <summary>
    /// Get a scope by its name with protected resources and clients
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ScopesLightWeightDto), (int)200)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetById(
        [FromRoute] string id,
        [FromQuery] int resourcePage = 1,
        [FromQuery] int resourcePageSize = 10,
        [FromQuery] int clientPage = 1,
        [FromQuery] int clientPageSize = 10
    )
    {
        // Four int values are passed by position, resource paging before client paging. Swapping
        // them would still compile, so this order must match the internal signature. With no query
        // values, resources and clients both start at page 1 with 10 per page.
        return await internalController.GetById(
            id,
            resourcePage,
            resourcePageSize,
            clientPage,
            clientPageSize
        );
    }
}
