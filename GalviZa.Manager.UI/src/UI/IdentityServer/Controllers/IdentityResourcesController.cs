/*
 * Handles identity resource administration under the IdentityResources route, covering create,
 * delete, get by id, list and update. Every action awaits the matching internal controller method
 * and returns its result as is, so validation and status codes come from that method. Listing
 * takes no paging values, only an optional name from the query string.
 */
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

[Route("[controller]")]
public class IdentityResourcesController : ControllerBase
{
    /// <summary>
    /// All five actions share this; it is assigned only in the constructor.
    /// </summary>
    private readonly IIdentityResourcesInternalController internalController;

    public IdentityResourcesController(IIdentityResourcesInternalController internalController)
    {
        // Rejecting a null dependency at construction lets every action call the field without a
        // null check.
        this.internalController =
            internalController ?? throw new ArgumentNullException(nameof(internalController));
    }

    /// <summary>
    /// Create a new identity resource
    /// </summary>
    [HttpPost]
    [ProducesResponseType((int)201)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> Create(
        [FromBody] CreateIdentityResourceDto resource
    )
    {
        return await internalController.Create(resource);
    }

    /// <summary>
    /// Delete an identity resource
    /// </summary>
    [HttpDelete("{id}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> Delete([FromRoute] string id)
    {
        return await internalController.Delete(id);
    }

    /// <summary>
    /// Get an identity resource by id
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(IdentityResourceDto), (int)200)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetById([FromRoute] string id)
    {
        return await internalController.GetById(id);
    }

    /// <summary>
    /// Get all identity resources
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<IdentityResourceDto>), (int)200)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> Get([FromQuery] string name = null)
    {
        // name defaults to null when the query string lacks it and is forwarded unchanged.
        return await internalController.Get(name);
    }

    /// <summary>
    /// Update an identity resource by id
    /// </summary>
    [HttpPut("{id}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> Update(
        [FromRoute] string id,
        [FromBody] IdentityResourceDto resource = null
    )
    {
        // resource defaults to null, so whatever is bound, null included, is handed over with id
        // for the internal controller to judge.
        return await internalController.Update(id, resource);
    }
}
