/*
 * Exposes the current user's permissions and the list of assignable permission names. Each action
 * first asks the authorization handler for view rights and replies 401 with the handler's advice
 * when refused. The class is marked as not a controller, so MVC does not route these actions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Dtos;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.Controllers
{
    [Route("[controller]")]
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.PermissionController.
    [NonController]
    public class PermissionController : Controller
    {
        private readonly IPermissionService permissionService;
        private readonly IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// Both dependencies are required; a null one fails construction with ArgumentNullException
        /// naming the parameter.
        /// </summary>
        public PermissionController(IPermissionService permissionService, IAuthorizationHandler authorizationHandler)
        {
            this.permissionService = permissionService ?? throw new ArgumentNullException(nameof(permissionService));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        [HttpGet]
        [ProducesResponseType(typeof(UserPermissions), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public async Task<IActionResult> GetPermissionsForUser()
        {
            var userPerms = await permissionService.GetUserPermissions();
            // A null result from the service is checked as an empty UserPermissions, but the
            // original null is still what Ok returns when the check passes.
            var canView = await authorizationHandler.CanView(userPerms ?? new UserPermissions());
            if (!canView.IsAuthorized)
                return Unauthorized(canView.FailureAdvice);
            
            return Ok(userPerms);
        }

        [HttpGet("avaliable")]
        [ProducesResponseType(typeof(string[]), 200)]
        [Produces("application/json")]
        public async Task<IActionResult> GetAvaliablePermissions()
        {
            // The check runs against empty permission and claim lists, so the outcome depends only
            // on how CanView treats a user with no data.
            var canView = await authorizationHandler.CanView(new UserPermissions(new System.Collections.Generic.List<Permission>(), new System.Collections.Generic.List<BusinessLogic.Entities.Services.ClaimDto>()));
            if (!canView.IsAuthorized)
                return Unauthorized(canView.FailureAdvice);

            // Names come back in the order Enum.GetNames gives, sorted by underlying value, with
            // None dropped by name; for members None, A and B the reply is [A, B].
            return Ok(Enum.GetNames(typeof(Permission)).Where(x => x != Enum.GetName(typeof(Permission), Permission.None)).ToArray());
        }
    }
}
