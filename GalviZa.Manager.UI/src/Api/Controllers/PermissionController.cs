/*
 * Serves two read-only GET endpoints: the current user's permission record and the names of
 * permissions that can be assigned. Both first ask the authorization handler's CanView and, if
 * refused, return 401 with the handler's failure advice. Neither endpoint writes audit records.
 */
using GalviZa.Manager.Api.Authorization;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Dtos;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.Api.Controllers;
    
    
/// <summary>
///     APIs to manage the Permission System
/// </summary>
[Route("[controller]")]
// Another generation: its routes are served by GalviZa.Manager.UI.Controllers.PermissionController.
[NonController]
public class PermissionController : Controller
{
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IPermissionService permissionService;
        private readonly IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// Constructor for PermissionController dependency injects
        /// </summary>
        public PermissionController(IHttpContextAccessor httpContextAccessor, IPermissionService permissionService, IAuthorizationHandler authorizationHandler) 
        {
            // Each dependency is null-checked so that wiring errors surface when the controller is
            // built.
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.permissionService = permissionService ?? throw new ArgumentNullException(nameof(permissionService));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        /// <summary>
        /// A Permission Record describes the identity clients/resources user can access in a wildcard/singular format 
        /// </summary>
        /// <returns>The permissions of the current user</returns>
        [HttpGet]
        [ProducesResponseType(typeof(UserPermissions),200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public async Task<IActionResult> GetPermissionsForUser()
        {
            // The permissions are fetched before authorization because the record itself is what
            // CanView is asked about.
            var userPermissions = await permissionService.GetUserPermissions();
            
            // A null record is replaced by an empty one only for the check; the response below
            // still returns the original value.
            var authorizationResult = await authorizationHandler.CanView(userPermissions ?? new UserPermissions());
            if (!authorizationResult.IsAuthorized)
            {
                return Unauthorized(authorizationResult.FailureAdvice);
            }
            
            return Ok(userPermissions);
        }
        
        /// <summary>
        /// Returns the names of all permissions that can be assigned
        /// </summary>
        [HttpGet("avaliable")]
        [ProducesResponseType(typeof(string[]),200)]
        [Produces("application/json")]
        public async Task<IActionResult> GetAvaliablePermissions()
        {
            // The check is given an empty permission record, with no permissions and no claims, so
            // the answer does not depend on any particular user's data.
            var authorizationResult = await authorizationHandler.CanView(new UserPermissions(Array.Empty<Permission>(), Array.Empty<ClaimDto>()));
            if (!authorizationResult.IsAuthorized)
            {
                return Unauthorized(authorizationResult.FailureAdvice);
            }
            
            // Returns every Permission member name except the one for Permission.None. For an enum
            // of None, A and B the result is ["A", "B"], in the order Enum.GetNames gives.
            return Ok(Enum.GetNames(typeof(Permission)).Where(x => x != Enum.GetName(typeof(Permission),Permission.None)).ToArray());
        }
}
