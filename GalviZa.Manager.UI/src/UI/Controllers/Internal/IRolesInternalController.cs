/*
 * Declares role endpoints. They create, read, update and delete roles and list them with an
 * optional name, sort and field selection. They add or remove users, or do both in one call, and
 * page through a role's users with an optional search query. They also add, delete or edit role
 * claims.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers.Internal;

public interface IRolesInternalController
{
    Task<IActionResult> Create(CreateRoleDto role);
    Task<IActionResult> Delete(string id);
    Task<IActionResult> Update(string id, RoleDto role);
    Task<IActionResult> GetById(string id);
    Task<IActionResult> Get(string? name = null, string? sort = null, string? fields = null);
    Task<IActionResult> AddUsers(string id, IList<UserDto> users);
    Task<IActionResult> RemoveUsers(string id, IList<UserDto> users);
    Task<IActionResult> GetUsersByRole(string id, int? page = null, int? pageSize = null, string? q = null);
    Task<IActionResult> AddAndRemoveUsers(string id, IList<AddOrRemoveUser> users);
    Task<IActionResult> AddClaim(string id, ClaimDto claim);
    Task<IActionResult> DeleteClaim(string id, ClaimDto claim);
    Task<IActionResult> EditClaim(string id, EditClaimDto dto);
}
