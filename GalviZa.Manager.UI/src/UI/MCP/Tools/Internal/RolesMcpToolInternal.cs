/*
 * Exposes role operations as internal tool methods. Create, delete, lookup and claim changes are
 * forwarded to the internal roles controller, with tool-friendly arguments first turned into that
 * controller's DTOs and sort/field strings. Update skips the controller. It loads the role through
 * the role service and checks authorization before reporting not-found. It then changes the loaded
 * role in place, saves it and records audit events directly.
 */
using System.ComponentModel;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Cydetra.CustomIdentity.Exceptions;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

public class RolesMcpToolInternal : Controllers.IdentityStoreController, IRolesMcpToolInternal
{
    /// <summary>
    /// The controller serves every method except UpdateRole. The audit service, role service and
    /// authorization handler are used only by UpdateRole.
    /// </summary>
    private IRolesInternalController _rolesController;
    private IRecordAuditEventsService _audit;
    private IRoleService _rolesService;
    private IAuthorizationHandler _authorizationHandler;

    public RolesMcpToolInternal(IRolesInternalController rolesInternalController, ILogger<RolesMcpToolInternal> logger, IAdminUIConfiguration adminUiConfiguration, IRecordAuditEventsService audit, IRoleService service, IAuthorizationHandler authorizationHandler) : base(adminUiConfiguration, logger)
    {
        _rolesController = rolesInternalController;
        _audit = audit;
        _rolesService = service;
        _authorizationHandler = authorizationHandler;
    }

    /// <summary>
    /// Auditing and authorization for creation are left to the controller's Create.
    /// </summary>
    public async Task<IActionResult> CreateRole(string name, string? description= null)
    {
        CreateRoleDto rolesDto = new CreateRoleDto()
        {
            Name = name,
            Description= description
        };

        var actionResult = await _rolesController.Create(rolesDto);
        return actionResult;
    }

    public async Task<IActionResult> DeleteRole(string id)
    {
        var actionResult = await _rolesController.Delete(id);
        return actionResult;
    }

    /// <summary>
    /// Partial update: a null argument keeps the stored value. The name and description follow
    /// different blank rules, shown below.
    /// </summary>
    public async Task<IActionResult> UpdateRole(string id, string? name = null, string? description= null)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            _audit.RecordFailure(AuditActions.ActionUpdateRole, AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("Id cannot be null or empty");
        }

        Role? foundRole;
        // RoleNotFoundException is turned into null so the authorization check still runs first.
        try
        {
            foundRole = await _rolesService.GetById(id);
        }
        catch (RoleNotFoundException)
        {
            foundRole = null;
        }

        // An empty Role stands in when none was found, so unauthorized callers get Unauthorized
        // and not NotFound.
        IAuthorizationResult authorizationResult = await _authorizationHandler.CanUpdate(foundRole ?? new Role());
        if (!authorizationResult.IsAuthorized)
        {
            // The requested id is audited even when no role was found. Only the name depends on
            // the lookup.
            _audit.RecordUnauthorizedFailure(AuditActions.ActionUpdateRole, AuditableResourceType.Role, id,
                foundRole?.Name);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (foundRole == null)
        {
            _audit.RecordFailure(AuditActions.ActionUpdateRole, AuditableResourceType.Role, id, string.Empty);
            return NotFound("Cannot find role with Id: "+id);
        }
        // A whitespace-only name keeps the current name. For example, "  " leaves "Admin"
        // unchanged.
        foundRole.Name = !string.IsNullOrWhiteSpace(name) ? name : foundRole.Name;
        // Only null keeps the description, so an empty string replaces it with empty.
        foundRole.Description = description ?? foundRole.Description;
        
        // The role returned by Update is ignored, and the response is a fixed message instead of
        // the role.
        await _rolesService.Update(foundRole);
        _audit.RecordSuccess(AuditActions.ActionUpdateRole, AuditableResourceType.Role, id, foundRole.Name, new("SuccessUpdateRole", _audit.GetResourceActor().DisplayName, foundRole.Name));
        return Ok("Updated successfully");
    }

    public async Task<IActionResult> GetRoleById(string id)
    {
        var actionResult = await _rolesController.GetById(id);
        return actionResult;
    }

    public async Task<IActionResult> GetRoles(string? name = null, bool sortDescending = false, bool includeUsers = false)
    {
        // Only name ordering is available. A leading "-" requests descending order from the
        // controller.
        var sort = sortDescending ? "-name" : "name";
        var fields = "id,name,description";

        // With includeUsers the field list becomes "id,name,description,users". Otherwise users
        // are not requested.
        if (includeUsers)
        {
            fields += ",users";
        }

        var actionResult = await _rolesController.Get(name, sort, fields);
        return actionResult;
    }

    /// <summary>
    /// The tool claim is mapped to the controller's ClaimDto. The role id and claim are then passed
    /// on unchanged.
    /// </summary>
    public async Task<IActionResult> AddClaimToRole(string id, ClaimMcpDto claim)
    {
        ClaimDto mappedClaim = claim.ToClaimDto();
        var actionResult = await _rolesController.AddClaim(id, mappedClaim);
        return actionResult;
    }

    public async Task<IActionResult> DeleteClaimFromRole(string id, ClaimMcpDto claim)
    {
        ClaimDto mappedClaim = claim.ToClaimDto();
        var actionResult = await _rolesController.DeleteClaim(id, mappedClaim);
        return actionResult;
    }

    /// <summary>
    /// The old and new claims are flattened into one EditClaimDto. Type and value are copied from
    /// each side, so the controller receives both the claim to find and its replacement.
    /// </summary>
    public async Task<IActionResult> EditClaimInRole(string id, ClaimMcpDto originalClaim, ClaimMcpDto newClaim)
    {
        EditClaimDto editClaim = new EditClaimDto()
        {
            OldClaimType = originalClaim.Type,
            OldClaimValue = originalClaim.Value,
            NewClaimType = newClaim.Type,
            NewClaimValue = newClaim.Value
        };
        var actionResult = await _rolesController.EditClaim(id, editClaim);
        return actionResult;
    }
}
