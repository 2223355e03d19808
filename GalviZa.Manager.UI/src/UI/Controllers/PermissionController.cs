using GalviZa.Manager.Authorization;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Dtos;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers;

/// <summary>
/// The permission controller.
/// </summary>
[Route("[controller]")]
public class PermissionController : Controller
{
    private readonly IPermissionService permissionService;
    private readonly IAuthorizationHandler authorizationHandler;

    /// <summary>Initializes a new instance of the <see cref="PermissionController" /> class.</summary>
    /// <param name="permissionService">The permission service implementation.</param>
    /// <param name="authorizationHandler">The authorization handler.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="permissionService"/> or <paramref name="authorizationHandler"/> is null.</exception>
    public PermissionController(IPermissionService permissionService, IAuthorizationHandler authorizationHandler)
    {
        this.permissionService = permissionService ?? throw new ArgumentNullException(nameof(permissionService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }

    /// <summary>
    /// Gets a list of permissions for a user.
    /// </summary>
    /// <returns>An <see cref="OkObjectResult"/> object containing permissions in a JSON format.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(UserPermissions), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Produces("application/json")]
    public async Task<IActionResult> GetPermissionsForUser()
    {
        var permissions = await permissionService.GetUserPermissions();

        // When the service returns null, an empty UserPermissions is checked in its place. Once
        // authorised, null is then returned as the body.
        var hasViewPermisions = await authorizationHandler.CanView(permissions ?? new UserPermissions());

        if (!hasViewPermisions.IsAuthorized)
        {
            return Unauthorized(hasViewPermisions.FailureAdvice);
        }

        return Ok(permissions);
    }

    /// <summary>
    /// Gets a list of all permissions.
    /// </summary>
    /// <returns>An <see cref="OkObjectResult"/> object containing permissions in a JSON format.</returns>
    [HttpGet("avaliable")]
    [ProducesResponseType(typeof(string[]), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<IActionResult> GetAvaliablePermissions()
    {
        // No user data is involved here, so the check is made against an empty permission and
        // claim list.
        var hasViewPermisions = await authorizationHandler.CanView(new UserPermissions(new List<Permission>(), new List<ClaimDto>()));

        if (!hasViewPermisions.IsAuthorized)
        {
            return Unauthorized(hasViewPermisions.FailureAdvice);
        }

        // This returns every Permission name except NoPermissionSet, in the order Enum.GetNames
        // gives (by underlying value). A new enum member appears here with no other change.
        return Ok(Enum.GetNames(typeof(Permission)).Where(x => x != Enum.GetName(typeof(Permission), Permission.None)).ToArray());
    }
}
