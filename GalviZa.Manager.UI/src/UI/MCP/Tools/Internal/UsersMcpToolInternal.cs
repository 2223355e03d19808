/*
 * Exposes user-management operations as MCP server tools, mostly by passing arguments to an
 * injected IUsersInternalController and returning its IActionResult unchanged. A few tools do
 * more. CreateUser creates the user and then adds roles in a second call. UpdateUser loads the
 * user, checks update authorization, merges only the supplied fields and saves through
 * IUserService. Get turns boolean filters into the text arguments the controller takes.
 * GetUsersByRole checks view authorization, resolves the role and queries the users in it.
 * UpdateUser and GetUsersByRole record their own authorization failures and successes through the
 * audit service.
 */
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.BusinessLogic.Extensions;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Controllers;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Models;
using CYDETRA.Audit;
using System.ComponentModel;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

/// <summary>
/// Provides methods for managing users in the identity provider.
/// </summary>
/// <remarks>This class serves as a tool for various user management operations, including creating, updating,
/// deleting users, as well as handling roles, claims, and user grants. It interacts with underlying services to perform
/// these operationsand ensures proper authorization and logging for all actions.</remarks>
public class UsersMcpToolInternal : IdentityStoreController, IUsersMcpToolInternal
{
    /// <summary>
    /// Most tools hand off to this controller; the services below are used only by the update and
    /// role-lookup paths.
    /// </summary>
    private readonly IUsersInternalController usersInternalController;
    private readonly IUserService userService;
    private readonly IRecordAuditEventsService audit;
    private readonly IAuditDescriptionService auditDescription;
    private readonly IRoleService roleService;
    private readonly IAuthorizationHandler authorizationHandler;

    /// <summary>
    /// The base class receives the configuration and logger, which are later used here as
    /// adminUiConfiguration and logger.
    /// </summary>
    public UsersMcpToolInternal(IUsersInternalController usersInternalController, IUserService userService, ILogger<UsersMcpToolInternal> logger, IRecordAuditEventsService audit, IAuditDescriptionService auditDescription, IRoleService roleService, IAuthorizationHandler authorizationHandler, IAdminUIConfiguration adminUiConfiguration) : base(adminUiConfiguration, logger)
    {
        this.usersInternalController = usersInternalController ?? throw new ArgumentNullException(nameof(usersInternalController));
        this.userService = userService ?? throw new ArgumentNullException(nameof(userService));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
        this.roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }

    [McpServerTool, Description("Create a new user.")]
    public async Task<IActionResult> CreateUser(string username, string? password = null, string? email = null, string? firstName = null, string? lastName = null, List<string>? roles = null, List<ClaimMcpDto>? claims = null)
    {
        // A whitespace-only email counts as missing, so with RequireEmail on, email "  " returns
        // 400 before anything is created.
        if (this.adminUiConfiguration.UsernamePolicy.RequireEmail && string.IsNullOrWhiteSpace(email))
        {
            return new BadRequestObjectResult("Email is required to create a new user.");
        }

        // Create takes no roles, so the roles passed here are added to the created user after it.
        var createDto = new CreateUserDto
        {
            Username = username,
            Password = password,
            Email = email,
            FirstName = firstName,
            LastName = lastName,
            Claims = claims?.Select(c => DtoMappers.ToClaimDto(c)).ToList(),
        };

        var result = await usersInternalController.Create(createDto);
        // Roles are added only when the create returned a CreatedAtActionResult holding a UserDto;
        // an error or any other result shape is returned as is.
        if (roles == null || roles.Count == 0 || result is not CreatedAtActionResult { Value: UserDto createdUser })
        {
            return result;
        }

        var rolesResult = await usersInternalController.AddRoles(createdUser.Subject, roles);
        // If adding roles does not return OkResult, the caller gets that result even though the
        // user was already created; on success the original created result is returned.
        return rolesResult is OkResult ? result : rolesResult;
    }

    [McpServerTool, Description("Update a user.")]
    public Task<IActionResult> UpdateUser(string subject, string? username = null, string? email = null, string? firstName = null, string? lastName = null, bool? isBlocked = null)
    {
        // The first delegate does the update; the second logs and records a failed
        // ActionUpdateUser audit with the requested username, or an empty string when none was
        // given.
        return ExecuteIdentityStoreAction(() => InternalUpdateUser(subject, username, email, firstName, lastName, isBlocked), () =>
        {
            logger.LogError(1001, "Unhandled exception in Get");
            audit.RecordFailure("ActionUpdateUser", AuditableResourceType.User, subject, username ?? string.Empty);
        });
    }

    private async Task<IActionResult> InternalUpdateUser(string subject, string? username = null, string? email = null, string? firstName = null, string? lastName = null, bool? isBlocked = null)
    {
        // A missing user comes back as null here instead of an exception.
        var foundUser = await FindUserBySubject(subject);
        // Authorization is checked before existence, against an empty User when none was found, so
        // an unauthorized caller gets 401 whether or not the subject exists.
        var canUpdateResult = await authorizationHandler.CanUpdate(foundUser ?? new BusinessLogic.Entities.Services.User());

        if (!canUpdateResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionUpdateUser", AuditableResourceType.User, subject, foundUser?.Username ?? string.Empty);
            return new UnauthorizedObjectResult(canUpdateResult.FailureAdvice);
        }

        if (foundUser is null)
        {
            logger.LogError(4000, "User is null, Cannot Update User for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionUpdateUser", AuditableResourceType.User, subject, username ?? string.Empty);
            return new BadRequestObjectResult($"User with subject {subject} not found");
        }

        // userToUpdate is built from foundUser through a UserDto mapping, and foundUser is still
        // used afterward as the old state for the audit difference text.
        var userToUpdate = DtoMappers.ToUser(DtoMappers.ToUserDto(foundUser));

        // A null or whitespace username keeps the current one, so the username cannot be cleared
        // through this tool.
        userToUpdate.Username = !string.IsNullOrWhiteSpace(username) ? username : userToUpdate.Username;
        // For email, first name and last name, null leaves the field unchanged and "" clears it to
        // null; for example, email "" sets Email to null, while email null keeps the stored value.
        if (email is not null)
        {
            userToUpdate.Email = email == "" ? null : email;
        }
        if (firstName is not null)
        {
            userToUpdate.FirstName = firstName == "" ? null : firstName;
        }
        if (lastName is not null)
        {
            userToUpdate.LastName = lastName == "" ? null : lastName;
        }
        // A null isBlocked keeps the current blocked state.
        userToUpdate.IsBlocked = isBlocked ?? userToUpdate.IsBlocked;

        await userService.Update(userToUpdate);
        // The user is read again after saving so the returned DTO shows the stored state.
        var updatedUser = await userService.GetBySubject(userToUpdate.Subject);
        logger.LogInformation(1004, "Successfully Updated User by Subject {SUBJECT}", subject);
        // The difference description compares the edited userToUpdate against the loaded
        // foundUser.
        audit.RecordSuccess("ActionUpdateUser", AuditableResourceType.User, subject, userToUpdate.Username, new FormattedString("SuccessUpdateUser", new object[] { audit.GetResourceActor().DisplayName, userToUpdate.Username, auditDescription.BuildUpdateDifferencesDescription<UserDto>(DtoMappers.ToUserDto(userToUpdate), DtoMappers.ToUserDto(foundUser)) }));
        return new OkObjectResult(DtoMappers.ToUserDto(updatedUser));
    }

    [McpServerTool, Description("Add roles to a user.")]
    public async Task<IActionResult> AddRoles(string subject, List<string> roles)
    {
        return await usersInternalController.AddRoles(subject, roles);
    }

    [McpServerTool, Description("Delete roles from a user.")]
    public async Task<IActionResult> DeleteRoles(string subject, List<string> roles)
    {
        return await usersInternalController.DeleteRoles(subject, roles);
    }

    [McpServerTool, Description("Add claims to a user.")]
    public async Task<IActionResult> AddClaim(string subject, ClaimMcpDto claims)
    {
        return await usersInternalController.AddClaim(subject,  DtoMappers.ToClaimDto(claims));
    }

    [McpServerTool, Description("Delete claims from a user.")]
    public async Task<IActionResult> DeleteClaim(string subject,  ClaimMcpDto claims)
    {
        return await usersInternalController.DeleteClaim(subject, DtoMappers.ToClaimDto(claims));
    }

    [McpServerTool, Description("Delete a user.")]
    public async Task<IActionResult> DeleteUser(string subject)
    {
        return await usersInternalController.Delete(subject);
    }

    [McpServerTool, Description("Get a list of users with claims and roles.")]
    public async Task<IActionResult> Get(int page, int pageSize, bool active, bool blocked, bool deleted, string? query, bool searchOnClaimValue, bool includeClaims)
    {
        // Builds space-separated state text from the flags: active and blocked true with deleted
        // false gives "active blocked ", and all false gives "".
        var state = (active ? "active " : "") + (blocked ? "blocked " : "") + (deleted ? "deleted":"");
        // Both flags true gives "claims collections"; only searchOnClaimValue gives "claims ".
        var options = (searchOnClaimValue ? "claims " : "") + (includeClaims ? "collections" : "");
        return await usersInternalController.GetWithClaimsAndRoles(page, pageSize, state, query, options);
    }

    [McpServerTool, Description("Get a user by subject or username.")]
    public async Task<IActionResult> GetUserByIdentifier(string identifier, bool byUsername = false)
    {
        return await usersInternalController.GetByIdentifier(identifier,byUsername);
    }

    [McpServerTool, Description("Get a list of users in a role.")]
    public async Task<IActionResult> GetUsersByRole(string roleIdOrName, bool byRoleName = false, int page = 1, int pageSize = 25, bool active = true, bool blocked = false, bool deleted = false, string? query = null, bool includeClaims = false)
    {
        // View permission is checked against an empty User, so the check is not tied to any
        // particular user.
        var canDoAnythingAuthorization = await authorizationHandler.CanView(new BusinessLogic.Entities.Services.User());
        if(!canDoAnythingAuthorization.IsAuthorized)
        {
            // In the failure audit, an id goes into the subject field and a role name into the
            // username field.
            var userSubject = !byRoleName ? roleIdOrName : string.Empty;
            var username = byRoleName ? roleIdOrName : string.Empty;
            audit.RecordUnauthorizedFailure("ActionGetUsersByRole", AuditableResourceType.User, userSubject, username);
            return new UnauthorizedObjectResult(canDoAnythingAuthorization.FailureAdvice);
        }

        BusinessLogic.Entities.Services.Role? foundRole;

        if (byRoleName)
        {
            // The lookup can return several roles, so the results are filtered below to those
            // whose Name equals roleIdOrName exactly.
            IList<BusinessLogic.Entities.Services.Role>? roles = await roleService.Get(roleIdOrName);
            // When the lookup returns nothing, the tool replies with 400.
            if(roles == null || !roles.Any())
            {
                return new BadRequestObjectResult($"No role found with id or name {roleIdOrName}");
            }
            var filteredRoles = roles.Where(r=> r.Name == roleIdOrName).ToList();
            // More than one exact name match returns 400 listing every matching id.
            if (filteredRoles.Count > 1)
            {
                return new BadRequestObjectResult($"Multiple roles found with name {roleIdOrName} with these ids: {string.Join(", ", filteredRoles.Select(r => r.Id))}");
            }
            // If roles came back but none matched exactly, foundRole is null at this point.
            foundRole = filteredRoles.FirstOrDefault();
        }
        else
        {
            // On the id path a missing role gives a null foundRole and no 400 is returned.
            foundRole = await roleService.GetById(roleIdOrName);
        }

        var pagination = new Pagination(page, pageSize);
        var userState = new UserState(active, blocked, deleted);
        // When no role was resolved, null is passed as the role id.
        var users = await userService.FindFastIsInRole(pagination, userState, foundRole?.Id, query);

        // The success audit names the role, or null when none was resolved.
        audit.RecordSuccess("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUserIsInRole", audit.GetResourceActor().DisplayName, foundRole?.Name));

        // Paging fields are copied from the service result, and each user is mapped to the
        // lightweight in-role DTO.
        return new OkObjectResult(new PagedResult<UserLightweightIsInRoleDto>
        {
            CurrentPage = users.CurrentPage,
            IsSorted = users.IsSorted,
            PageCount = users.PageCount,
            PageSize = users.PageSize,
            Results = users.Results.Select(user=> DtoMappers.ToUserLightweightIsInRoleDto(user)).ToList(),
            TotalCount = users.TotalCount
        });
    }

    [McpServerTool, Description("Gets the list of app that are associated with the user ")]
    public async Task<IActionResult> GetUserApps(string subject)
    {
        return await usersInternalController.GetUserApplications(subject);
    }

    [McpServerTool, Description("Gets the list of login providers that the user is associated with")]
    public async Task<IActionResult> GetExternalLogins(string subject)
    {
        return await usersInternalController.GetUserLogins(subject);
    }

    [McpServerTool, Description("Revokes all user tokens and consents for this user")]
    public Task<IActionResult> RevokeAllUserGrants(string subject)
    {
        return usersInternalController.RevokeAllUserGrants(subject);
    }

    [McpServerTool, Description("Revokes all user tokens and consents for this user, for the supplied client")]
    public Task<IActionResult> RevokeUserGrantToClient(string userId, string clientId)
    {
        return usersInternalController.RevokeUserGrantToClient(userId, clientId);
    }

    [McpServerTool, Description("Resets a users password. This requires an administrator to obtain a new temporary password for the user")]
    public Task<IActionResult> ResetPassword(string userId)
    {
        return usersInternalController.ResetPassword(userId);
    }

    [McpServerTool, Description("Resets a users MFA authentication. This effectively removes their account from external IDPs")]
    public Task<IActionResult> ResetMfa(string userId)
    {
        return usersInternalController.ResetMfa(userId);
    }

    /// <summary>
    /// Turns UserNotFoundException into a null result; any other exception from GetBySubject
    /// propagates to the caller.
    /// </summary>
    private async Task<BusinessLogic.Entities.Services.User?> FindUserBySubject(string subject)
    {
        BusinessLogic.Entities.Services.User? foundUser = null;
        try
        {
            foundUser = await userService.GetBySubject(subject);
        }
        catch (UserNotFoundException)
        {
        }

        return foundUser;
    }
}
