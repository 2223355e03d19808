/*
 * Manages protected resources under the ProtectedResources route: create, delete, single and list
 * reads, paged reads, a list of all scopes, update, and the secrets and scopes attached to one
 * resource. Each action forwards its route, query and body values to the injected internal
 * controller and returns that IActionResult unchanged, so that method decides the status codes and
 * payloads. The id route value is the resource name rather than a numeric key, while secretId is
 * an integer. Only the update and delete scope routes carry ProcessRouteScopeName.
 */
using GalviZa.Manager.BusinessLogic.Attributes;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

[Route("[controller]")]
public class ProtectedResourcesController : ControllerBase
{
    /// <summary>
    /// This is the only collaborator; every action reads it and nothing reassigns it after the
    /// constructor.
    /// </summary>
    private readonly IProtectedResourcesInternalController internalController;

    public ProtectedResourcesController(IProtectedResourcesInternalController internalController)
    {
        // Null is rejected here so that a failed registration shows up when the controller is
        // created.
        this.internalController =
            internalController ?? throw new ArgumentNullException(nameof(internalController));
    }

    /// <summary>
    /// Only 201 and 400 are declared; the actual result is whatever the internal Create returns.
    /// </summary>
    [HttpPost]
    [ProducesResponseType((int)201)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> Create(
        [FromBody] CreateProtectedResourceDto resource
    )
    {
        return await internalController.Create(resource);
    }

    /// <summary>
    /// Delete a protected resource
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
    /// Get a protected resource by id
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ProtectedResourceDto), (int)200)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> GetById([FromRoute] string id)
    {
        return await internalController.GetById(id);
    }

    /// <summary>
    /// Get a list of protected resources
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<ProtectedResourceDto>), (int)200)]
    [Produces("application/json")]
    public async Task<IActionResult> Get([FromQuery] string name = null)
    {
        // Returns an unpaged list; name defaults to null and is forwarded as given.
        return await internalController.Get(name);
    }

    /// <summary>
    /// Get a paginated list of protected resources
    /// </summary>
    [HttpGet("getPaginated")]
    [ProducesResponseType(typeof(List<ProtectedResourceDto>), (int)200)]
    [Produces("application/json")]
    public async Task<IActionResult> GetPaginated(
        [FromQuery] int page = 1,
        int pagesize = 25,
        string name = null
    )
    {
        // Only page is marked FromQuery, but pagesize and name are also bound from the request,
        // and binding names are case-insensitive, so ?page=2&pageSize=50 gives page 2 and pagesize
        // 50. The literal getPaginated segment outranks {id}, so GET
        // ProtectedResources/getPaginated never reaches GetById.
        return await internalController.GetPaginated(page, pagesize, name);
    }

    [HttpGet("scopes")]
    [ProducesResponseType(typeof(List<ScopeDto>), (int)200)]
    [Produces("application/json")]
    public async Task<IActionResult> GetAllScopes()
    {
        // The literal scopes segment takes precedence over {id}, so GET ProtectedResources/scopes
        // lands here, and a resource named scopes cannot be fetched through GetById.
        return await internalController.GetAllScopes();
    }

    /// <summary>
    /// Update a protected resource's properties
    /// </summary>
    [HttpPut("{id}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> Update(
        [FromRoute] string id,
        [FromBody] ProtectedResourceDto resource
    )
    {
        return await internalController.Update(id, resource);
    }

    /// <summary>
    /// Add a secret to a Protected Resource
    /// </summary>
    /// <param name="id">The Protected Resource Name (e.g API Scope Name)</param>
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
    /// Update a secret on a protected resource
    /// </summary>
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
        // id names the resource and secretId is the integer secret key; both pass on with the
        // body.
        return await internalController.UpdateSecret(id, secretId, secret);
    }

    /// <summary>
    /// Delete a secret from a protected resource
    /// </summary>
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

    /// <summary>
    /// Add a scope to a protected resource
    /// </summary>
    [HttpPost("{id}/scopes")]
    [ProducesResponseType((int)200)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> AddScope(
        [FromRoute] string id,
        [FromBody] ScopeDto scope
    )
    {
        // This route has no scopeName segment and no ProcessRouteScopeName attribute; the scope is
        // read wholly from the body.
        return await internalController.AddScope(id, scope);
    }

    /// <summary>
    /// Update a scope on a protected resource
    /// </summary>
    [ProcessRouteScopeName]
    [HttpPut("{id}/scopes/{scopeName}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [ProducesResponseType((int)404)]
    [Produces("application/json")]
    public async Task<IActionResult> UpdateScope(
        [FromRoute] string id,
        [FromRoute] string scopeName,
        [FromBody] ScopeDto scope
    )
    {
        // id and scopeName come from the path and the replacement scope from the body, and they
        // are passed in that order.
        return await internalController.UpdateScope(id, scopeName, scope);
    }

    /// <summary>
    /// Delete a scope from a protected resource
    /// </summary>
    [ProcessRouteScopeName]
    [HttpDelete("{id}/scopes/{scopeName}")]
    [ProducesResponseType((int)204)]
    [ProducesResponseType((int)400)]
    [Produces("application/json")]
    public async Task<IActionResult> DeleteScope(
        [FromRoute] string id,
        [FromRoute] string scopeName
    )
    {
        // Mirrors UpdateScope's routing, including ProcessRouteScopeName, but sends no body.
        return await internalController.DeleteScope(id, scopeName);
    }
}
