/*
 * Handles role administration requests: creating, deleting, updating, reading and listing roles,
 * changing which users hold a role, and adding, removing or editing a role's claims. Most Internal
 * methods follow the same path. They validate the input, load the role through
 * IRoleService.GetById and ask the authorization handler whether the caller may act on it. Where
 * the action is tied to one role, they also check whether the caller may apply that role's "role"
 * claim. Only then do they call the service, write one audit success event and return an HTTP
 * result. Every early return writes exactly one failure or unauthorized-failure audit event first.
 * The controller keeps no per-request state; it shares only its three injected dependencies across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models;
using IdentityModel.AspNetCore.OAuth2Introspection;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CYDETRA.Audit;
using Cydetra.CustomIdentity;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Models;
using Role = GalviZa.Manager.BusinessLogic.Entities.Services.Role;
using User = GalviZa.Manager.BusinessLogic.Entities.Services.User;
using DtoMappers = GalviZa.Manager.BusinessLogic.Mappers.DtoMappers;


namespace GalviZa.Manager.UI.Controllers.Internal;

/// <summary>
/// Role administration endpoints. Each public action hands its Internal counterpart to
/// ExecuteIdentityStoreAction, together with a callback that records a failure audit event for that
/// action. Each Internal method checks permissions before it changes or returns anything, and
/// records one audit event per outcome.
/// </summary>
// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class RolesInternalController : IdentityStoreController, IRolesInternalController
{
    /// <summary>
    /// Role store operations: lookup, create, update, delete, membership and claim changes. Every
    /// data change in this controller goes through it.
    /// </summary>
    private readonly IRoleService service;
    /// <summary>
    /// Audit sink for every outcome. It also supplies the acting user's display name through
    /// GetResourceActor for the success messages.
    /// </summary>
    private readonly IRecordAuditEventsService audit;

    /// <summary>
    /// Answers permission questions (CanCreate, CanView, CanUpdate, CanDelete, CanApplyClaim). Each
    /// answer carries IsAuthorized and FailureAdvice, which is returned as the Unauthorized body.
    /// </summary>
    private readonly IAuthorizationHandler
        authorizationHandler;

    /// <summary>
    /// The logger and the admin UI configuration go to the base class; the other three dependencies
    /// are kept here.
    /// </summary>
    public RolesInternalController(IRoleService service, IRecordAuditEventsService audit,
        IAuthorizationHandler authorizationHandler, ILogger<RolesInternalController> logger, IAdminUIConfiguration adminUiConfiguration)
        : base(adminUiConfiguration, logger)
    {
        // Each dependency is null-checked, so a missing registration fails when the controller is
        // built rather than on the first request.
        this.service = service ?? throw new ArgumentNullException(nameof(service));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.authorizationHandler =
            authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }

    public Task<IActionResult> Create(CreateRoleDto role)
    {
        return ExecuteIdentityStoreAction(() => InternalCreate(role), () =>
        {
            // The role may be null here, so the name is read with ?. and the identifier is left
            // empty because no id exists before creation.
            audit.RecordFailure("ActionCreateRole", AuditableResourceType.Role, string.Empty, role?.Name);
        });
    }
    /// <summary>
    /// The DTO is mapped to a service Role before the permission check, so CanCreate judges the
    /// same object that is later passed to service.Create.
    /// </summary>
    public async Task<IActionResult> InternalCreate(CreateRoleDto role)
    {
        if (role == null)
        {
            audit.RecordFailure("ActionCreateRole", AuditableResourceType.Role, string.Empty, string.Empty);
            // A null body returns 400 before any authorization call, and the audit event carries
            // empty identifier and name.
            return BadRequest("role is required.");
        }

        var roleAsService = DtoMappers.ToRole(role);

        var authorizationResult = await authorizationHandler.CanCreate(roleAsService);

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionCreateRole", AuditableResourceType.Role, string.Empty, role.Name);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        // The audit identifier and the route value both come from the object the service returns,
        // because the incoming DTO has no id yet.
        var created = await service.Create(roleAsService);
        audit.RecordSuccess("ActionCreateRole", AuditableResourceType.Role, created.Id, role.Name, new FormattedString("SuccessCreateRole", audit.GetResourceActor().DisplayName, role.Name));
        // Returns 201 with a location that points to the GetById action on the "Roles" controller
        // for the new id; the body is a fixed message, not the role.
        return CreatedAtAction(nameof(GetById), "Roles", new { id = created.Id }, "Role Successfully Created");
    }

    public Task<IActionResult> Delete(string id)
    {
        return ExecuteIdentityStoreAction(() => InternalDelete(id), () =>
        {
            // Only the raw id is known in this callback, so it is recorded as both the identifier
            // and the name.
            audit.RecordFailure("ActionDeleteRole", AuditableResourceType.Role, id, id);
        });
    }
    /// <summary>
    /// Runs its checks in this order: blank id gives 400, then CanDelete, then the not-found check,
    /// then the role-claim check, and only then the delete.
    /// </summary>
    public async Task<IActionResult> InternalDelete(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionDeleteRole", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id is required.");
        }

        var role = await service.GetById(id);

        // When no role matches the id, an empty Role is passed instead of null. The permission
        // check therefore always runs before the not-found check, so a caller who fails it gets
        // 401 even for an unknown id.
        var authorizationResult = await authorizationHandler.CanDelete(role ?? new Role());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionDeleteRole", AuditableResourceType.Role, id, role?.Name);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (role == null)
        {
            audit.RecordFailure("ActionDeleteRole", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        // A second, separate gate: the caller must also be allowed to grant the role's own claim.
        // For a role named "Auditors" this asks about the claim ("role", "Auditors").
        var authorizedClaimResult = await authorizationHandler.CanApplyClaim(role, new ClaimDto("role", role.Name));

        if (!authorizedClaimResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionDeleteRole", AuditableResourceType.Role, id,
                role.Name);
            return Unauthorized(authorizedClaimResult.FailureAdvice);
        }

        // Deletes the stored role object that was loaded above, not a new object built from the
        // id.
        await service.Delete(role);
        audit.RecordSuccess("ActionDeleteRole", AuditableResourceType.Role, id, role.Name, new FormattedString("SuccessCreateRole", audit.GetResourceActor().DisplayName, role.Name));
        return NoContent();
    }

    public Task<IActionResult> Update(string id, RoleDto role)
    {
        return ExecuteIdentityStoreAction(() => InternalUpdate(id, role), () =>
        {
            audit.RecordFailure("ActionUpdateRole", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Checks in this order: the id, the body, CanUpdate, the not-found check, then two role-claim
    /// checks, one on the current name and one on the requested name.
    /// </summary>
    public async Task<IActionResult> InternalUpdate(string id, RoleDto role)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionUpdateRole", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id cannot be null");
        }

        if (role == null)
        {
            audit.RecordFailure("ActionUpdateRole", AuditableResourceType.Role, id, string.Empty);
            return BadRequest("role is required.");
        }

        var foundRole = await service.GetById(id);
        // As in Delete, an empty Role stands in for a missing one, so CanUpdate is answered before
        // a 404 can be returned.
        var authorizationResult = await authorizationHandler.CanUpdate(foundRole ?? new Role());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionUpdateRole", AuditableResourceType.Role, id, foundRole?.Name);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (foundRole == null)
        {
            audit.RecordFailure("ActionUpdateRole", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        // The caller must be allowed to apply the claim for the role's current name before that
        // role may be changed.
        var authorizedClaimResult =
            await authorizationHandler.CanApplyClaim(foundRole, new ClaimDto("role", foundRole.Name));

        if (!authorizedClaimResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionUpdateRole", AuditableResourceType.Role, id,
                foundRole.Name);
            return Unauthorized(authorizedClaimResult.FailureAdvice);
        }

        // Overwrites whatever id the body carried with the stored id, so the update always targets
        // the role found by the route id. This changes the caller's DTO instance.
        role.Id = foundRole.Id;
        var serviceRole = DtoMappers.ToRole(role);

        // The second check uses the requested name. Renaming "Editors" to "Publishers" needs
        // permission for both ("role", "Editors") above and ("role", "Publishers") here.
        authorizedClaimResult =
            await authorizationHandler.CanApplyClaim(serviceRole, new ClaimDto("role", role.Name));

        if (!authorizedClaimResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionUpdateRole", AuditableResourceType.Role, id,
                role.Name);
            return Unauthorized(authorizedClaimResult.FailureAdvice);
        }


        await service.Update(serviceRole);

        // The success event names the role by its name before the update, not the new one.
        audit.RecordSuccess("ActionUpdateRole", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessUpdateRole", audit.GetResourceActor().DisplayName, foundRole.Name));
        return NoContent();
    }

    public Task<IActionResult> GetById(string id)
    {
        return ExecuteIdentityStoreAction(() => InternalGetById(id), () =>
        {
            audit.RecordFailure("ActionGetRoleById", AuditableResourceType.Role, id, string.Empty);
        });
    }

    /// <summary>
    /// Read-only lookup guarded by the same pattern: blank id gives 400, then CanView on the role
    /// or an empty Role, then 404.
    /// </summary>
    public async Task<IActionResult> InternalGetById(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionGetRoleById", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id is required.");
        }

        var role = await service.GetById(id);
        var authorizationResult = await authorizationHandler.CanView(role ?? new Role());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetRole", AuditableResourceType.Role, id, role?.Name ?? string.Empty);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (role == null)
        {
            audit.RecordFailure("ActionGetRole", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        audit.RecordSuccess("ActionGetRoleById", AuditableResourceType.Role, id, role.Name, new FormattedString("SuccessGetRoleById", audit.GetResourceActor().DisplayName, role.Name));
        // The result is mapped with ToRoleWithClaimsDto. This shape differs from the four-field
        // RoleDto that the list action returns.
        return Ok(DtoMappers.ToRoleWithClaimsDto(role));
    }

    public Task<IActionResult> Get(string name = null, string sort = null, string fields = null)
    {
        return ExecuteIdentityStoreAction(() => InternalGet(name, sort, fields), () =>
        {
            audit.RecordFailure("ActionGetRole", AuditableResourceType.Role);
        });
    }

    /// <summary>
    /// Builds the ordering and field lists from comma-separated query strings, lets the service
    /// filter by name, and authorizes against the first result.
    /// </summary>
    public async Task<IActionResult> InternalGet(string name, string sort, string fields)
    {
        var orderings = new List<RoleOrderBy>();
        var selectedFields = new List<RoleFields>();

        if (!string.IsNullOrWhiteSpace(sort))
        {
            // Tokens are passed to OrderingMapper exactly as split, with no trimming, and in
            // request order. Sort "name,description" yields two orderings, name first.
            orderings.AddRange(sort.Split(',').Select(x => OrderingMapper.ToRoleOrder(x)).ToList());
        }

        // Whitespace-only or null values leave the list empty, and the service receives an empty
        // list rather than null.
        if (!string.IsNullOrWhiteSpace(fields))
        {
            selectedFields.AddRange(fields.Split(',').Select(x => OrderingMapper.ToRoleField(x)).ToList());
        }

        var foundRoles = await service.Get(name, orderings, selectedFields);

        // Permission is judged on one role only, the first returned, or on an empty Role when
        // nothing matched. The rest of the list is not checked one by one.
        var authorizationResult = await authorizationHandler.CanView(foundRoles.FirstOrDefault() ?? new Role());

        if (!authorizationResult.IsAuthorized)
        {
            // A list request has no single target, so both the identifier and the name use
            // AuditResourceIdentifier.All.
            audit.RecordUnauthorizedFailure("ActionGetRole", AuditableResourceType.Role, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        // Only a null name selects the plain message. An empty-string name still selects the
        // by-name message.
        var successFormatter = name == null
            ? new FormattedString("SuccessGetRoles", audit.GetResourceActor().DisplayName)
            : new FormattedString("SuccessGetRolesByName", audit.GetResourceActor().DisplayName, name);

        audit.RecordSuccess("ActionGetRole", AuditableResourceType.Role, AuditResourceIdentifier.All, AuditResourceIdentifier.All, successFormatter);

        // Every returned item is projected to the same four properties, whatever the fields
        // parameter asked for. That selection only reaches the service.
        return Ok(foundRoles.Select(x => new RoleDto
        {
            Id = x.Id,
            Name = x.Name,
            Description = x.Description,
            Reserved = x.Reserved,
        }).ToList());
    }

    public Task<IActionResult> AddUsers(string id, IList<UserDto> users)
    {
        return ExecuteIdentityStoreAction(() => InternalAddUsers(id, users), () =>
        {
            audit.RecordFailure("ActionAddRoleToUsers", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Unlike the role-level actions, this path has no CanView or CanUpdate call. The role must
    /// exist, the list must be non-empty, and the caller must be allowed to apply the role claim.
    /// </summary>
    public async Task<IActionResult> InternalAddUsers(string id, IList<UserDto> users)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionAddRoleToUsers", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id cannot be null");
        }

        var foundRole = await service.GetById(id);

        // The not-found check comes before the list check here. An unknown id with an empty list
        // therefore returns 404, not 400.
        if (foundRole == null)
        {
            audit.RecordFailure("ActionAddRoleToUsers", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        // A null list and an empty list are both rejected, and the audit event can include the
        // role name because the role is already loaded.
        if (users == null || !users.Any())
        {
            audit.RecordFailure("ActionAddRoleToUsers", AuditableResourceType.Role, id, foundRole.Name);
            return BadRequest("A list of users is required");
        }

        var authorizedClaimResult =
            await authorizationHandler.CanApplyClaim(foundRole, new ClaimDto("role", foundRole.Name));

        if (!authorizedClaimResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionAddRoleToUsers", AuditableResourceType.Role, id,
                foundRole.Name);
            return Unauthorized(authorizedClaimResult.FailureAdvice);
        }

        // Each UserDto is mapped to a service User first. The service receives the whole batch in
        // one call.
        await service.AddUsers(foundRole, users.Select(x => DtoMappers.ToUser(x)).ToList());

        audit.RecordSuccess("ActionAddRoleToUsers", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessAddRoleToUsers", audit.GetResourceActor().DisplayName, foundRole.Name));
        // Returns 200 with no body, and one audit event covers the whole batch.
        return Ok();
    }


    public Task<IActionResult> RemoveUsers(string id, IList<UserDto> users)
    {
        return ExecuteIdentityStoreAction(() => InternalRemoveUsers(id, users), () =>
        {
            audit.RecordFailure("ActionRemoveRoleFromUser", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Follows the same steps and order as InternalAddUsers, differing only in the service call and
    /// the audit action names.
    /// </summary>
    public async Task<IActionResult> InternalRemoveUsers(string id, IList<UserDto> users)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionRemoveRoleFromUser", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id cannot be null");
        }

        var foundRole = await service.GetById(id);

        if (foundRole == null)
        {
            audit.RecordFailure("ActionRemoveRoleFromUser", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        if (users == null || !users.Any())
        {
            audit.RecordFailure("ActionRemoveRoleFromUser", AuditableResourceType.Role, id, foundRole.Name);
            return BadRequest("A list of roles is required");
        }
        var authorizedClaimResult =
            await authorizationHandler.CanApplyClaim(foundRole, new ClaimDto("role", foundRole.Name));

        if (!authorizedClaimResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionRemoveRoleFromUser", AuditableResourceType.Role, id,
                foundRole.Name);
            return Unauthorized(authorizedClaimResult.FailureAdvice);
        }

        // Each incoming UserDto is mapped with DtoMappers.ToUser before the batch removal.
        await service.RemoveUsers(foundRole, users.Select(x => DtoMappers.ToUser(x)).ToList());

        audit.RecordSuccess("ActionRemoveRoleFromUser", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessRemoveRoleFromUsers", audit.GetResourceActor().DisplayName, foundRole.Name));
        return Ok();
    }

    public Task<IActionResult> GetUsersByRole(string id, int? page = null, int? pageSize = null, string q = null)
    {
        return ExecuteIdentityStoreAction(() => InternalGetUsersByRole(id, page, pageSize, q), () =>
        {
            audit.RecordFailure("ActionGetUsersByRole", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Lists a role's members one page at a time. It needs two view permissions: one on the role
    /// and one on users in general.
    /// </summary>
    public async Task<IActionResult> InternalGetUsersByRole(string id, int? page, int? pageSize, string q)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionGetUsersByRole", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id cannot be null");
        }

        var foundRole = await service.GetById(id);
        // As elsewhere, the empty Role substitute makes an unauthorized caller get 401 before any
        // 404 for an unknown id.
        var authorizationResult = await authorizationHandler.CanView(foundRole ?? new Role());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetUsersByRole", AuditableResourceType.Role, id, foundRole?.Name ?? string.Empty);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (foundRole == null)
        {
            audit.RecordFailure("ActionGetUsersByRole", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        // The second CanView uses a blank User, so it asks about viewing users in general, not any
        // particular member.
        authorizationResult = await authorizationHandler.CanView(new User());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetUsersByRole", AuditableResourceType.Role, id, foundRole.Name ?? string.Empty);
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        // Missing paging values default to page 0 and 25 per page. With page 3 and no pageSize
        // this passes Pagination(3, 25). No range checks happen here, so negative or zero values
        // reach the service unchanged.
        var p = page ?? 0;
        var ps = pageSize ?? 25;

        // The raw route id and the search text q are passed through unchanged. Filtering and
        // paging happen in the service.
        var users = await service.GetUsersByRole(id, new BusinessLogic.Shared.Models.Pagination(p, ps), q);

        audit.RecordSuccess("ActionGetUsersByRole", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessGetUsersByRole", audit.GetResourceActor().DisplayName, foundRole.Name));
        // The paging metadata is copied from the service result as is, and only the result items
        // are reshaped into lightweight user DTOs.
        return new OkObjectResult(new BusinessLogic.Shared.Models.PagedResult<UserLightWeightDto>
        {
            PageCount = users.PageCount,
            TotalCount = users.TotalCount,
            CurrentPage = users.CurrentPage,
            PageSize = users.PageSize,
            Results = users.Results.Select(x => x.ToUserLightWeightDto()).ToList(),
            IsSorted = users.IsSorted
        });
    }

    public Task<IActionResult> AddAndRemoveUsers(string id, IList<AddOrRemoveUser> users)
    {
        return ExecuteIdentityStoreAction(() => InternalAddAndRemoveUsers(id, users), () =>
        {
            audit.RecordFailure("ActionAddOrRemoveUsersFromRole", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Applies a mixed batch of membership changes. Here the list check comes before the role
    /// lookup, so an empty list gives 400 even for an unknown id.
    /// </summary>
    public async Task<IActionResult> InternalAddAndRemoveUsers(string id, IList<AddOrRemoveUser> users)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionAddOrRemoveUsersFromRole", AuditableResourceType.Role, string.Empty, string.Empty);
            return BadRequest("id cannot be null");
        }

        if (users == null || !users.Any())
        {
            audit.RecordFailure("ActionAddOrRemoveUsersFromRole", AuditableResourceType.Role, id, string.Empty);
            return BadRequest("A list of users is required");
        }

        var foundRole = await service.GetById(id);

        if (foundRole == null)
        {
            audit.RecordFailure("ActionAddOrRemoveUsersFromRole", AuditableResourceType.Role, id, string.Empty);
            return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
        }

        // A single role-claim check covers every entry in the batch, whether it adds or removes a
        // user.
        var authorizedClaimResult =
            await authorizationHandler.CanApplyClaim(foundRole, new ClaimDto("role", foundRole.Name));
        if (!authorizedClaimResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionAddOrRemoveUsersFromRole", AuditableResourceType.Role, id, foundRole.Name);
            return Unauthorized(authorizedClaimResult.FailureAdvice);
        }

        // The whole list, with each entry's direction, goes to the service in one call. Audit
        // events are written only after that call returns.
        await service.AddAndRemoveUsers(foundRole, users);
        // One success event per entry, filed under the user's Subject as a User resource rather
        // than under the role. A batch with three adds and one remove writes four events.
        foreach (var user in users.Where(x => x.AddOrRemove == RemoveOrAddFromRole.Add))
        {
            audit.RecordSuccess("ActionUserAssignRole", AuditableResourceType.User, user.Subject,
                user.Username, new FormattedString("SuccessUserAssignRole", audit.GetResourceActor().DisplayName,
                    foundRole.Name, user.Username));
        }
        foreach (var user in users.Where(x => x.AddOrRemove == RemoveOrAddFromRole.Remove))
        {
            audit.RecordSuccess("ActionUserUnassignRole", AuditableResourceType.User, user.Subject,
                user.Username, new FormattedString("SuccessUserUnassignRole",
                    audit.GetResourceActor().DisplayName, foundRole.Name, user.Username));
        }
        // Returns 200 with no body. The per-user events above are the only record of what changed.
        return Ok();
    }

    public Task<IActionResult> AddClaim(string id, ClaimDto claim)
    {
        return ExecuteIdentityStoreAction(() => InternalAddClaim(id, claim), () =>
        {
            audit.RecordFailure("ActionAddRoleClaim", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// A local try/catch turns RoleNotFoundException and ClaimTypeNotFoundException raised anywhere
    /// in this body into 400 responses with their own audit events. Any other exception leaves the
    /// method unchanged.
    /// </summary>
    public async Task<IActionResult> InternalAddClaim(string id, ClaimDto claim)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // Logged with event id 4005. The failure audit here carries no identifier or name.
                logger.LogError(4005, "Creating Claim failed, bad request");
                audit.RecordFailure("ActionAddRoleClaim", AuditableResourceType.Role);
                return BadRequest("Subject is null");
            }

            var foundRole = await service.GetById(id);
            // The role-level permission is CanUpdate, because adding a claim changes the role.
            var authorizationResult = await authorizationHandler.CanUpdate(foundRole ?? new Role());

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionAddRoleClaim", AuditableResourceType.Role, id, foundRole?.Name ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // A role returned with a null Id is treated the same as no role at all.
            if (foundRole?.Id == null)
            {
                audit.RecordFailure("ActionAddRoleClaim", AuditableResourceType.Role, id, string.Empty);
                return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
            }


            // The claim is checked only after the role lookup and authorization. A missing role
            // with a null claim therefore returns 404 or 401, not 400.
            if (claim is null)
            {
                logger.LogError(4016, "Claim is nullCannot create");
                audit.RecordFailure("ActionAddRoleClaim", AuditableResourceType.Role, id, foundRole.Name);
                return BadRequest("A Claim is required");
            }

            // Checks the actual claim being added, not the role's name claim.
            var authorizedClaimResult = await authorizationHandler.CanApplyClaim(foundRole, claim);

            if (!authorizedClaimResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionAddRoleClaim", AuditableResourceType.Role, id,
                    foundRole.Name);
                return Unauthorized(authorizedClaimResult.FailureAdvice);
            }

            logger.LogInformation(1003, "Creating Claim");

            // The claim DTO is converted with ToClaim. The role the service returns becomes the
            // 200 response body.
            var role = await service.AddClaim(foundRole, claim.ToClaim());

            logger.LogInformation(1003, "Successfully Created Claim");
            audit.RecordSuccess("ActionAddRoleClaim", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessRoleAddClaim", audit.GetResourceActor().DisplayName, claim.Type, claim.Value, foundRole.Name));

            return Ok(role);
        }
        catch (RoleNotFoundException)
        {
            logger.LogInformation(4021, "Creating Claim failed, bad request");
            audit.RecordFailure("ActionAddRoleClaim", AuditableResourceType.Role, id, string.Empty);
            return BadRequest("Role not found.");
        }
        catch (ClaimTypeNotFoundException)
        {
            logger.LogError(4003, "ClaimType");
            // This failure is filed under the ClaimType resource, with the requested claim type as
            // its identifier.
            audit.RecordFailure("ActionAddRoleClaim", AuditableResourceType.ClaimType, claim?.Type, string.Empty);
            return BadRequest("Claim type not found.");
        }
    }

    public Task<IActionResult> DeleteClaim(string id, ClaimDto claim)
    {
        return ExecuteIdentityStoreAction(() => InternalDeleteClaim(id, claim), () =>
        {
            audit.RecordFailure("ActionDeleteRoleClaim", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Mirrors InternalAddClaim step for step, but catches only RoleNotFoundException. A
    /// ClaimTypeNotFoundException here propagates to the wrapper.
    /// </summary>
    public async Task<IActionResult> InternalDeleteClaim(string id, ClaimDto claim)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                logger.LogError(4012, "Deleting Claim failed, bad request");
                audit.RecordFailure("ActionDeleteRoleClaim", AuditableResourceType.Role);
                return BadRequest("Subject is null");
            }

            var foundRole = await service.GetById(id);
            // Removing a claim is also guarded by CanUpdate on the role, with an empty Role
            // standing in when none was found.
            var authorizationResult = await authorizationHandler.CanUpdate(foundRole ?? new Role());

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteRoleClaim", AuditableResourceType.Role, id, foundRole?.Name ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // As in AddClaim, a role with a null Id counts as not found.
            if (foundRole?.Id == null)
            {
                audit.RecordFailure("ActionDeleteRoleClaim", AuditableResourceType.Role, id, string.Empty);
                return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
            }


            if (claim is null)
            {
                logger.LogError(4009, "Claim is nullCannot create");
                audit.RecordFailure("ActionDeleteRoleClaim", AuditableResourceType.Role, id, foundRole.Name);
                return BadRequest("A Claim is required");
            }

            // The caller must be allowed to apply the very claim being removed.
            var authorizedClaimResult = await authorizationHandler.CanApplyClaim(foundRole, claim);

            if (!authorizedClaimResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteRoleClaim", AuditableResourceType.Role, id,
                    foundRole.Name);
                return Unauthorized(authorizedClaimResult.FailureAdvice);
            }

            logger.LogInformation(1005, "Deleting Claim");

            // The role returned after removal is sent back in the 200 response.
            var role = await service.DeleteClaim(foundRole, claim.ToClaim());

            logger.LogInformation(1005, "Successfully Deleted Claim");

            audit.RecordSuccess("ActionDeleteRoleClaim", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessRoleDeleteClaim", audit.GetResourceActor().DisplayName, claim.Type, claim.Value, foundRole.Name));

            return Ok(role);
        }
        catch (RoleNotFoundException)
        {
            logger.LogInformation(4013, "Deleting Claim failed, bad request");
            audit.RecordFailure("ActionDeleteRoleClaim", AuditableResourceType.Role, id, string.Empty);
            return BadRequest("Role not found.");
        }
    }

    public Task<IActionResult> EditClaim(string id, EditClaimDto dto)
    {
        return ExecuteIdentityStoreAction(() => InternalEditClaim(id, dto), () =>
        {
            audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, id);
        });
    }

    /// <summary>
    /// Replaces one claim on a role with another. Both claims must be fully given and both must
    /// pass the claim-permission check.
    /// </summary>
    public async Task<IActionResult> InternalEditClaim(string id, EditClaimDto dto)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                logger.LogError(4012, "Updating Claim failed, bad request");
                audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role);
                return BadRequest("Subject is null");
            }

            var foundRole = await service.GetById(id);
            var authorizationResult = await authorizationHandler.CanUpdate(foundRole ?? new Role());

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, foundRole?.Name ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            if (foundRole?.Id == null)
            {
                audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, string.Empty);
                return NotFound(new FormattedString("Role not found by {IdentifierName} {Identifier}", id));
            }


            // The four DTO fields are checked in order: old type, old value, new type, new value.
            // The first blank one gives 400 and is logged with its own event id, 4017 to 4020. A
            // null DTO fails the first check.
            if (dto is null || string.IsNullOrWhiteSpace(dto.OldClaimType))
            {
                logger.LogError(4017, "Cannot Delete Claim, Old Claim Type is null");
                audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, foundRole.Name);
                return BadRequest("A Claim is required");
            }

            if (string.IsNullOrWhiteSpace(dto.OldClaimValue))
            {
                logger.LogError(4018, "Cannot Delete Claim, Old Claim Value is null");
                audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, foundRole.Name);
                return BadRequest("A Claim is required");
            }

            if (string.IsNullOrWhiteSpace(dto.NewClaimType))
            {
                logger.LogError(4019, "Cannot Delete Claim, New Claim Type is null");
                audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, foundRole.Name);
                return BadRequest("A Claim is required");
            }

            if (string.IsNullOrWhiteSpace(dto.NewClaimValue))
            {
                logger.LogError(4020, "Cannot Delete Claim, New Claim Value is null");
                audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, foundRole.Name);
                return BadRequest("A Claim is required");
            }

            // Both the claim being removed and the claim replacing it must pass. Changing
            // ("department", "sales") to ("department", "support") asks about each pair
            // separately.
            var authorizedClaimResult =
                await authorizationHandler.CanApplyClaim(foundRole, new ClaimDto(dto.OldClaimType, dto.OldClaimValue));

            if (!authorizedClaimResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionEditRoleClaim", AuditableResourceType.Role, id,
                    foundRole.Name);
                return Unauthorized(authorizedClaimResult.FailureAdvice);
            }

            authorizedClaimResult =
                await authorizationHandler.CanApplyClaim(foundRole, new ClaimDto(dto.NewClaimType, dto.NewClaimValue));

            if (!authorizedClaimResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionEditRoleClaim", AuditableResourceType.Role, id,
                    foundRole.Name);
                return Unauthorized(authorizedClaimResult.FailureAdvice);
            }

            logger.LogInformation(1004, "Updating Claim");

            // Builds System.Security.Claims.Claim objects straight from the DTO strings, unlike
            // the other claim actions, which use ToClaim.
            var role = await service.EditClaim(foundRole,
                new Claim(dto.OldClaimType, dto.OldClaimValue),
                new Claim(dto.NewClaimType, dto.NewClaimValue));

            logger.LogInformation(1004, "Successfully Updated Claim");
            audit.RecordSuccess("ActionEditRoleClaim", AuditableResourceType.Role, id, foundRole.Name, new FormattedString("SuccessRoleEditClaim", audit.GetResourceActor().DisplayName, dto.OldClaimType, dto.OldClaimValue, dto.NewClaimType, dto.NewClaimValue, foundRole.Name));

            return Ok(role);
        }
        catch (RoleNotFoundException)
        {
            logger.LogInformation(4013, "Updating Claim failed, bad request");
            audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.Role, id, string.Empty);
            return BadRequest("Role not found.");
        }
        catch (ClaimTypeNotFoundException)
        {
            // The ClaimType audit event uses the old claim type as its identifier, read with ?.
            // because dto may be null in this handler.
            logger.LogError(4003, "ClaimType");
            audit.RecordFailure("ActionEditRoleClaim", AuditableResourceType.ClaimType, dto?.OldClaimType,
                string.Empty);
            return BadRequest("Claim type not found.");
        }
    }
}
