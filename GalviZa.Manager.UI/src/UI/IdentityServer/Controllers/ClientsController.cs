/*
 * Exposes client administration over HTTP under the Clients route: creating, cloning, reading,
 * listing, updating and deleting clients, plus adding, updating and deleting their secrets. No
 * action does any work of its own; each awaits the matching method on the injected internal
 * controller and returns that IActionResult unchanged, so that method decides the status codes and
 * bodies. The ProducesResponseType attributes only describe those outcomes for API metadata and do
 * not enforce them.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

/// <summary>
/// The [controller] token becomes the class name without its Controller suffix, so DELETE
/// Clients/abc reaches Delete with id "abc".
/// </summary>
[Route("[controller]")]
public class ClientsController : ControllerBase
{
    /// <summary>
    /// Every action calls this; it is set once in the constructor and never replaced.
    /// </summary>
    private readonly IClientsInternalController internalController;

    public ClientsController(IClientsInternalController internalController)
    {
        // Throwing here makes a missing dependency fail when the controller is built, instead of
        // surfacing later as a null reference inside an action.
        this.internalController =
            internalController ?? throw new ArgumentNullException(nameof(internalController));
    }

    /// <summary>
    /// Create a new client
    /// </summary>
    [HttpPost]
    [ProducesResponseType((int)201)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> Create([FromBody] CreateClientDto client)
    {
        return await internalController.Create(client);
    }

    /// <summary>
    /// Clone a client
    /// </summary>
    /// <param name="id">The ClientId (not the database id)</param>
    [HttpPost("{id}/clone")]
    [ProducesResponseType((int)201)]
    [ProducesResponseType((int)400)]
    [Consumes("application/vnd.adminui.clone-client-v1+json")]
    [Produces("application/json")]
    public async Task<IActionResult> Clone(
        [FromRoute] string id,
        [FromBody] CloneClientDto cloneClientDto
    )
    {
        // This runs only for requests sent with the clone vendor media type named in Consumes;
        // requests with other content types are turned away before reaching this line.
        return await internalController.Clone(id, cloneClientDto);
    }

    [HttpDelete("{id}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> Delete([FromRoute] string id)
    {
        return await internalController.Delete(id);
    }

    /// <summary>
    /// Get a client
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ClientDto), (int)200)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> GetById([FromRoute] string id)
    {
        return await internalController.GetById(id);
    }

    /// <summary>
    /// Get a list of clients
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(BusinessLogic.Shared.Models.PagedResult<ClientDto>), (int)200)]
    [Produces("application/json")]
    public async Task<IActionResult> Get(
        int page = 1,
        int pageSize = 25,
        string name = null
    )
    {
        // page 1 and pageSize 25 apply when the request omits them, and name stays null when
        // absent. All three are passed through as is, with no range checks here.
        return await internalController.Get(page, pageSize, name);
    }

    /// <summary>
    /// Update client
    /// </summary>
    [HttpPut("{id}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> Update(
        [FromRoute] string id,
        [FromBody] ClientDto client
    )
    {
        return await internalController.Update(id, client);
    }

    /// <summary>
    /// Add a secret to a client
    /// </summary>
    /// <param name="id">The ClientId (not the database id)</param>
    [HttpPost("{id}/secrets")]
    [ProducesResponseType((int)200)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> AddSecret(
        [FromRoute] string id,
        [FromBody] CreateSecretDto secret
    )
    {
        return await internalController.AddSecret(id, secret);
    }

    /// <summary>
    /// Update a secret on a client
    /// </summary>
    /// <param name="id">The ClientId (not the database id)</param>
    [HttpPut("{id}/secrets/{secretId}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> UpdateSecret(
        [FromRoute] string id,
        [FromRoute] int secretId,
        [FromBody] SecretDto secret
    )
    {
        // id is the string ClientId and secretId is an integer route value; both go on with the
        // body in that order.
        return await internalController.UpdateSecret(id, secretId, secret);
    }

    /// <summary>
    /// Delete a secret on a client
    /// </summary>
    /// <param name="id">The ClientId (not the database id)</param>
    [HttpDelete("{id}/secrets/{secretId}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> DeleteSecret(
        [FromRoute] string id,
        [FromRoute] int secretId
    )
    {
        return await internalController.DeleteSecret(id, secretId);
    }
}
