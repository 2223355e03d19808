/*
 * Exposes the user-management HTTP API under /Users as a thin routing layer. Each action binds its
 * route, query, body or form input and forwards it unchanged to IUsersInternalController,
 * returning that task directly without awaiting or inspecting it. Validation, persistence and the
 * actual status codes therefore come from the internal controller; this class fixes only URLs,
 * HTTP verbs, documented response types and paging defaults.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Controllers.Internal;

namespace GalviZa.Manager.UI.Controllers;

[Route("[controller]")]
public class UsersController : ControllerBase
{
    /// <summary>
    /// Set once by the constructor and shared by every action; each endpoint depends on it.
    /// </summary>
    private IUsersInternalController _usersInternalController;

    public UsersController(IUsersInternalController usersInternalController)
    {
        _usersInternalController = usersInternalController;
    }

    /// <summary>
    /// Routing ranks a literal segment above a parameter, so GET /Users/default-user-exists reaches
    /// this action rather than GetBySubject. IgnoreApi keeps it out of generated API descriptions
    /// while it stays callable.
    /// </summary>
    [HttpGet("default-user-exists")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public Task<IActionResult> DefaultUserExists() =>
        _usersInternalController.GetDefaultUser();

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public Task<IActionResult> Create([FromBody] CreateUserDto user) =>
        _usersInternalController.Create(user);
    
    /// <summary>
    /// The literal initialadmin path takes the same CreateUserDto body as Create but goes to a
    /// separate internal method, CreateInitialAdmin.
    /// </summary>
    [HttpPost("initialadmin")]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public Task<IActionResult> CreateInitialAdmin([FromBody] CreateUserDto user) =>
        _usersInternalController.CreateInitialAdmin(user);

    [HttpDelete("{subject}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public Task<IActionResult> Delete([FromRoute] string subject) =>
        _usersInternalController.Delete(subject);

    /// <summary>
    /// For DELETE the literal removedefaultuser segment outranks {subject}, so a request to
    /// /Users/removedefaultuser is routed here and not to Delete.
    /// </summary>
    [HttpDelete("removedefaultuser")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public Task<IActionResult> DeleteDefaultUser() =>
        _usersInternalController.DeleteDefaultUser();

    [HttpGet("{subject}")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> GetBySubject([FromRoute] string subject) =>
        _usersInternalController.GetByIdentifier(subject);

    /// <summary>
    /// Uses the same lookup as GetBySubject with the second argument set to true; the username/
    /// prefix keeps this route apart from {subject}.
    /// </summary>
    [HttpGet("username/{username}")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> GetByUserName([FromRoute] string username) =>
        _usersInternalController.GetByIdentifier(username, true);

    /// <summary>
    /// Omitted paging values default to page 0 and pageSize 25, so GET /Users?q=ann asks for the
    /// first page of 25 matches; state, q and advancedFilters pass through as null when absent.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(BusinessLogic.Shared.Models.PagedResult<UserDto>), 200)]
    [Produces("application/json")]
    public Task<IActionResult> Get(
        [FromQuery] int? page = null, [FromQuery] int? pageSize = null,
        [FromQuery] string? state = null, [FromQuery]string? q = null,
        [FromQuery]string? advancedFilters = null)=>
        _usersInternalController.GetWithClaimsAndRoles(page ?? 0, pageSize ?? 25, state, q, advancedFilters);

    /// <summary>
    /// Same paging defaults and filters as Get but routed to the lightweight listing; the literal
    /// lightweight segment outranks {subject} for GET.
    /// </summary>
    [HttpGet("lightweight")]
    [ProducesResponseType(typeof(BusinessLogic.Shared.Models.PagedResult<UserLightWeightDto>), 200)]
    [Produces("application/json")]
    public Task<IActionResult> GetLightWeight(
        [FromQuery] int? page = null, [FromQuery] int? pageSize = null,
        [FromQuery] string? state = null, [FromQuery]string? q = null,
        [FromQuery]string? advancedFilters = null) =>
        _usersInternalController.GetLightWeight(page ?? 0, pageSize ?? 25, state, q,
            advancedFilters);

    /// <summary>
    /// roleId comes from the route, while searchTerm and state are optional query filters; paging
    /// falls back to page 0 and size 25 as in the other listings.
    /// </summary>
    [HttpGet("lightweight/isinrole/{roleId}")]
    [ProducesResponseType(typeof(BusinessLogic.Shared.Models.PagedResult<UserLightweightIsInRoleDto>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> GetLightweightIsInRole(
        [FromRoute] string roleId, [FromQuery] int? page = null, [FromQuery] int? pageSize = null,
        [FromQuery] string? searchTerm = null, [FromQuery] string? state = null) =>
        _usersInternalController.GetUsersInRole(roleId, page ?? 0, pageSize ?? 25, searchTerm, state);

    /// <summary>
    /// The route subject and the body's user are passed separately, so any comparison between them
    /// is left to the internal controller.
    /// </summary>
    [HttpPut("{subject}")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> Update([FromRoute] string subject, [FromBody] UserDto user) =>
        _usersInternalController.Update(subject, user);

    [HttpPost("{subject}/roles")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> AddRoles([FromRoute] string subject, [FromBody] IList<string> roles) =>
        _usersInternalController.AddRoles(subject, roles);

    /// <summary>
    /// Like DeleteClaim and DeleteUserLogin, this DELETE reads its payload from the request body,
    /// so clients must send the role names as a JSON list with the request.
    /// </summary>
    [HttpDelete("{subject}/roles")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> DeleteRoles([FromRoute] string subject, [FromBody] IList<string> roles) =>
        _usersInternalController.DeleteRoles(subject, roles);

    [HttpPost("{subject}/claims")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> AddClaim([FromRoute] string subject, [FromBody] ClaimDto claim) =>
        _usersInternalController.AddClaim(subject, claim);

    [HttpDelete("{subject}/claims")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> DeleteClaim([FromRoute] string subject, [FromBody] ClaimDto claim) =>
        _usersInternalController.DeleteClaim(subject, claim);

    [HttpPut("{subject}/claims")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> EditClaim([FromRoute] string subject, [FromBody] EditClaimDto dto) =>
        _usersInternalController.EditClaim(subject, dto);

    [HttpGet("{subject}/apps")]
    [ProducesResponseType(typeof(List<ConsentDto>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> GetApps([FromRoute] string subject) =>
        _usersInternalController.GetUserApplications(subject);

    /// <summary>
    /// Without a client id this targets all of the user's grants; RevokeUserClient below narrows it
    /// to one client.
    /// </summary>
    [HttpDelete("{subject}/apps")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> RevokeUser([FromRoute] string subject) =>
        _usersInternalController.RevokeAllUserGrants(subject);

    [HttpDelete("{subject}/apps/{clientId}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> RevokeUserClient([FromRoute] string subject, [FromRoute] string clientId) =>
        _usersInternalController.RevokeUserGrantToClient(subject, clientId);

    /// <summary>
    /// Declared as GET but documented with 204 and no body; ResetMfa below has the same shape.
    /// </summary>
    [HttpGet("{subject}/password/reset")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> ResetPassword([FromRoute] string subject) =>
        _usersInternalController.ResetPassword(subject);

    [HttpGet("{subject}/mfa/reset")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> ResetMfa([FromRoute] string subject) =>
        _usersInternalController.ResetMfa(subject);

    [HttpGet("{subject}/logins")]
    [ProducesResponseType(typeof(List<UserLoginDto>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> GetUserLogins([FromRoute] string subject) =>
        _usersInternalController.GetUserLogins(subject);

    [HttpDelete("{subject}/logins")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Produces("application/json")]
    public Task<IActionResult> DeleteUserLogin([FromRoute] string subject, [FromBody] UserLoginDto userLogin) =>
        _usersInternalController.DeleteUserLogins(subject, userLogin);

    /// <summary>
    /// The route subject and the MergeUserDto body both go to the internal merge, which decides how
    /// the accounts are combined.
    /// </summary>
    [HttpPost("{subject}/merge")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Produces("application/json")]
    public Task<IActionResult> Merge([FromRoute] string subject, [FromBody] MergeUserDto mergeUserDto) =>
        _usersInternalController.Merge(subject, mergeUserDto);

    /// <summary>
    /// The CSV arrives as a form file bound to IFormFile; the response is documented as either 204
    /// with no body or 200 with file content, in text/csv or text/plain.
    /// </summary>
    [HttpPost("import")]
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(FileContentResult), 200)]
    [ProducesResponseType(400)]
    [Produces("text/csv", "text/plain")]
    public Task<IActionResult> ImportFromCsv(IFormFile file) => _usersInternalController.ImportFromCsv(file);
}
