/*
 * Serves role management over HTTP under the "Roles" route. Every action hands its bound arguments
 * straight to the injected internal roles controller and returns that call's task unchanged. This
 * class declares only the routes, verbs and binding sources; the internal controller decides the
 * status codes and bodies, so the ProducesResponseType attributes only describe responses. Plain
 * role reads and writes, user membership under {id}/users and claims under {id}/claims all key on
 * the same id route value.
 */
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers
{
    using Models = GalviZa.Manager.Models;

    [Route("[controller]")]
    public class RolesController : ControllerBase
    {
        /// <summary>
        /// This is the only dependency, and each action below forwards to exactly one of its
        /// methods. Changing what an endpoint returns means changing the implementation behind this
        /// interface, not this class.
        /// </summary>
        private readonly Controllers.Internal.IRolesInternalController m_RolesInternalController;

        public RolesController(Controllers.Internal.IRolesInternalController rolesInternalController)
        {
            m_RolesInternalController = rolesInternalController;
        }

        [HttpPost]
        [ProducesResponseType(201)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> Create([FromBody] CreateRoleDto role)
        {
            // The role comes from the JSON body; the response, including the 201 or 400, is
            // whatever the internal Create produces.
            return m_RolesInternalController.Create(role);
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [Produces("application/json")]
        public Task<IActionResult> Delete([FromRoute] string id)
        {
            return m_RolesInternalController.Delete(id);
        }

        /// <summary>
        /// The list endpoint takes no route value; filtering, ordering and field selection arrive
        /// as raw query strings.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(List<Models.RoleDto>), 200)]
        [Produces("application/json")]
        public Task<IActionResult> Get([FromQuery] string? name = null, [FromQuery] string? sort = null, [FromQuery] string? fields = null)
        {
            // Absent query parameters reach the internal Get as null, because each one defaults to
            // null.
            return m_RolesInternalController.Get(name, sort, fields);
        }

        /// <summary>
        /// The declared 200 body is a role together with its claims, a richer type than the RoleDto
        /// used by Update.
        /// </summary>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(BusinessLogic.Dtos.Identity.RoleWithClaimsDto), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> GetById([FromRoute] string id)
        {
            return m_RolesInternalController.GetById(id);
        }

        [HttpPut("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> Update(
            [FromRoute] string id,
            [FromBody] RoleDto role)
        {
            return m_RolesInternalController.Update(id, role);
        }

        /// <summary>
        /// The three verbs on {id}/users choose the internal method. PUT takes AddOrRemoveUser
        /// entries, so one call can mix additions and removals, while POST and DELETE take plain
        /// UserDto lists that are only added or only removed.
        /// </summary>
        [HttpPut("{id}/users")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> AddAndRemoveUsers(
            [FromRoute] string id,
            [FromBody] IList<BusinessLogic.Entities.Services.AddOrRemoveUser> users)
        {
            return m_RolesInternalController.AddAndRemoveUsers(id, users);
        }

        [HttpPost("{id}/users")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> AddUsers(
            [FromRoute] string id,
            [FromBody] IList<Models.UserDto> users)
        {
            return m_RolesInternalController.AddUsers(id, users);
        }

        /// <summary>
        /// DELETE reads its user list from the request body, so clients must send a body with this
        /// verb.
        /// </summary>
        [HttpDelete("{id}/users")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> RemoveUsers(
            [FromRoute] string id,
            [FromBody] IList<UserDto> users)
        {
            return m_RolesInternalController.RemoveUsers(id, users);
        }

        /// <summary>
        /// The path is {id}/users, but this action calls GetUsersByRole, and the declared 200 body
        /// is a paged result of lightweight users.
        /// </summary>
        [HttpGet("{id}/users")]
        [ProducesResponseType(typeof(BusinessLogic.Shared.Models.PagedResult<Models.UserLightWeightDto>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> GetUsers(
            [FromRoute] string id,
            [FromQuery] int? page = null,
            int? pageSize = null,
            string? q = null)
        {
            // Only page is marked [FromQuery]. pageSize and q have no source attribute, so default
            // model binding looks for them among form, route and query values; all three reach
            // GetUsersByRole as null when absent.
            return m_RolesInternalController.GetUsersByRole(id, page, pageSize, q);
        }

        /// <summary>
        /// The three claim actions on {id}/claims each carry RoleClaimsEnabled. POST adds, DELETE
        /// removes and PUT edits, and all three take their claim data from the body.
        /// </summary>
        [HttpPost("{id}/claims")]
        [BusinessLogic.Attributes.RoleClaimsEnabled]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> AddClaim(
            [FromRoute] string id,
            [FromBody] BusinessLogic.Entities.Services.ClaimDto claim)
        {
            return m_RolesInternalController.AddClaim(id, claim);
        }
        
        [HttpDelete("{id}/claims")]
        [BusinessLogic.Attributes.RoleClaimsEnabled]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> DeleteClaim(
            [FromRoute] string id,
            [FromBody] BusinessLogic.Entities.Services.ClaimDto claim)
        {
            return m_RolesInternalController.DeleteClaim(id, claim);
        }
        
        /// <summary>
        /// Editing takes an EditClaimDto rather than the ClaimDto used for adding and removing.
        /// </summary>
        [HttpPut("{id}/claims")]
        [BusinessLogic.Attributes.RoleClaimsEnabled]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> EditClaim(
            [FromRoute] string id,
            [FromBody] EditClaimDto dto)
        {
            return m_RolesInternalController.EditClaim(id, dto);
        }

    }
}
