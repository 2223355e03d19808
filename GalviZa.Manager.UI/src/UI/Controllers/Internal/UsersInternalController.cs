using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;
using GalviZa.Manager.Auditing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Cydetra.CustomIdentity.Exceptions;
using CYDETRA.Audit;
using User = GalviZa.Manager.BusinessLogic.Entities.Services.User;
using UserDto = GalviZa.Manager.Models.UserDto;
using RoleWithClaims = GalviZa.Manager.BusinessLogic.Entities.Identity.RoleWithClaims;

namespace GalviZa.Manager.UI.Controllers.Internal;

// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class UsersInternalController : IdentityStoreController, IUsersInternalController
{
    private readonly IUserService userService;
    private readonly IGrantService grantService;
    private readonly IRecordAuditEventsService audit;
    private readonly IAuditDescriptionService auditDescription;
    private readonly IRoleService roleService;
    private readonly IInitialAdminCreationService initialAdminCreationService;
    private readonly IAuthorizationHandler authorizationHandler;
    private readonly IMergeUserService mergeUserService;

    public UsersInternalController(IUserService userService,
                                   IGrantService grantService,
                                   ILogger<UsersInternalController> logger,
                                   IRecordAuditEventsService audit,
                                   IAuditDescriptionService auditDescription,
                                   IRoleService roleService,
                                   IInitialAdminCreationService initialAdminCreationService,
                                   IAuthorizationHandler authorizationHandler,
                                   IMergeUserService mergeUserService,
                                   IAdminUIConfiguration adminUiConfiguration)
        : base(adminUiConfiguration, logger)
    {
        // Every dependency is checked once here, so the action methods below use the fields
        // without further null checks.
        this.userService = userService ?? throw new ArgumentNullException(nameof(userService));
        this.grantService = grantService ?? throw new ArgumentNullException(nameof(grantService));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
        this.roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
        this.initialAdminCreationService = initialAdminCreationService ?? throw new ArgumentNullException(nameof(initialAdminCreationService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        this.mergeUserService = mergeUserService ?? throw new ArgumentNullException(nameof(mergeUserService));
    }

    /// <summary>
    /// Gets the default AdministratorUser
    /// </summary>
    /// <response code="204">The administratorUser was found</response>
    /// <response code="404">No administratorUser was found</response>
    public async Task<IActionResult> GetDefaultUser()
    {
        return await ExecuteIdentityStoreAction(InternalGetDefaultUser,
                                                () => logger.LogError(4023, "{Action} {Reason}", "Getting default User", "failed, bad request")
        );
    }

    /// <summary>
    /// This function retrieves the default administrator user.
    /// </summary>
    /// <returns>
    /// IActionResult. Returns the status code (204) back
    /// to the client. The default administrator user is retrieved from the service class and authorization takes place.
    /// </returns>
    private async Task<IActionResult> InternalGetDefaultUser()
    {
        try
        {
            logger.LogInformation(1002, "Finding User by '$Email {Email}'", "admin@vendor.example");
            User? user = await userService.GetDefaultAdministrator();

            // When no default administrator exists, CanView is judged on an empty User.
            // Authorization can therefore refuse before a 404 is returned.
            IAuthorizationResult authorizationResult = await authorizationHandler.CanView(user ?? new());

            if (!authorizationResult.IsAuthorized)
            {
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            logger.LogInformation(1002,
                                  "Successfully Retrieved item by Email {Email}",
                                  "admin@vendor.example");

            // A found administrator gives 204 with no body, because this endpoint only reports
            // existence.
            return user == null ?
                NotFound() :
                NoContent();
        }
        catch (UserNotFoundException)
        {
            return NotFound();
        }
    }

    /// <summary>
    /// Creates a User
    /// </summary>
    /// <param name="user">the User</param>
    /// <response code="201">The User was Created</response>
    /// <response code="400">The User was invalid for any reason</response>
    public async Task<IActionResult> Create(CreateUserDto user)
    {
        return await ExecuteIdentityStoreAction(() => InternalCreate(user),
                                                () =>
                                                {
                                                    logger.LogError(4005, "Creating User failed, bad request");
                                                    audit.RecordFailure("ActionCreateUser", AuditableResourceType.User);
                                                }
        );
    }

    /// <summary>
    /// This function creates a new user in the database with validation, authorization, auditing and logging.
    /// </summary>
    /// <param name="CreateUserDto">CreateUserDto is a data transfer object that
    /// contains information about the user being created</param>
    /// <returns>
    /// IActionResult. Returns the created user details with the status code (201) back
    /// to the client or an error message with the status code of 400, bad request
    /// </returns>
    private async Task<IActionResult> InternalCreate(CreateUserDto user)
    {
        try
        {
            // Authorization is checked against an empty User before the DTO is inspected. An
            // unauthorized caller gets 401 even for a null body.
            IAuthorizationResult authorizationResult = await authorizationHandler.CanCreate(new User());

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionCreateUser", AuditableResourceType.User, string.Empty, string.Empty);

                return Unauthorized(authorizationResult.FailureAdvice);
            }

            if (user == null)
            {
                logger.LogError(4004, "User is nullCannot create");
                audit.RecordFailure("ActionCreateUser", AuditableResourceType.User);
                return BadRequest("UserCannot be null");
            }

            logger.LogInformation(1003, "Creating User");
            User serviceUser = DtoMappers.ToUser(user);
            // The third argument is passed as true on every create through this endpoint.
            User newUser = await userService.Create(serviceUser, user.Password, true);

            logger.LogInformation(1003, "Successfully Created User");
            audit.RecordSuccess("ActionCreateUser", AuditableResourceType.User, serviceUser.Subject, serviceUser.Username, new FormattedString("SuccessCreateUser", audit.GetResourceActor().DisplayName, serviceUser.Username, auditDescription.BuildCreateDescription(user)));
            return CreatedAtAction(nameof(UsersController.GetBySubject), "Users", new { subject = newUser.Subject }, DtoMappers.ToUserDto(newUser));
        }
        catch (UserRegistrationException exception)
        {
            audit.RecordFailure("ActionCallUserRegistrationWebhook", AuditableResourceType.User);
            logger.LogError(1003, "Call to user registration webhook for user");
            return BadRequest(exception.Message);
        }
    }

    /// <summary>
    /// Creates the initial admin for the AdminUI. Only can be created if no
    /// Use exists in the system
    /// </summary>
    /// <param name="user">the User</param>
    /// <response code="201">The User was Created</response>
    /// <response code="400">The User was invalid for any reason</response>
    public async Task<IActionResult> CreateInitialAdmin(CreateUserDto user)
    {
        return await ExecuteIdentityStoreAction(() => InternalCreateInitialAdmin(user),
                                                () =>
                                                {
                                                    logger.LogInformation(40010, "Deleting User Subject {SUBJECT} failed, bad request", "admin@vendor.example");
                                                    audit.RecordFailure("ActionDeleteUser", AuditableResourceType.User, "admin@vendor.example", "admin@vendor.example");
                                                }
        );
    }

    /// <summary>
    /// InternalCreateInitialAdmin is an asynchronous function that creates an initial admin user with authorization checks and logging.
    /// </summary>
    /// <param name="CreateUserDto">CreateUserDto is a data transfer object that
    /// contains the necessary information to create a new user.</param>
    /// <returns>
    /// IActionResult. Returns the status code (201) back
    /// to the client or an error message with the status code of 400, bad request or if unauthorised 401
    /// </returns>
    private async Task<IActionResult> InternalCreateInitialAdmin(CreateUserDto user)
    {
        // A null DTO is mapped to an empty User so that the authorization calls below still have
        // an argument. The null check itself comes after them.
        User serviceUser = user == null ? new() : DtoMappers.ToUser(user);
        // Creating the initial admin requires both create and delete rights on the new user.
        IAuthorizationResult canCreateAuthResult = await authorizationHandler.CanCreate(serviceUser);
        IAuthorizationResult canDeleteAuthResult = await authorizationHandler.CanDelete(serviceUser);

        if (user == null)
        {
            logger.LogError(4004, "User is nullCannot create");
            audit.RecordFailure("ActionCreateUser", AuditableResourceType.User);
            return BadRequest("UserCannot be null");
        }

        if (!canCreateAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionCreateUser", AuditableResourceType.User, string.Empty, string.Empty);
            return Unauthorized(canCreateAuthResult.FailureAdvice);
        }

        if (!canDeleteAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionCreateUser", AuditableResourceType.User, string.Empty, string.Empty);
            return Unauthorized(canDeleteAuthResult.FailureAdvice);
        }

        // The caller must also be allowed to apply the administrator role claim, because the
        // created account receives that role.
        IAuthorizationResult claimAuthResult = await authorizationHandler.CanApplyClaim(serviceUser, new ClaimDto("role", "AdminUI Administrator"));

        if (!claimAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionCreateUser", AuditableResourceType.User, string.Empty, string.Empty);
            return Unauthorized(claimAuthResult.FailureAdvice);
        }

        // The password is read only after the null check above has returned for a null DTO.
        User newUser = await initialAdminCreationService.CreateInitialAdmin(serviceUser, user.Password);

        logger.LogInformation(1003, "Successfully Created User");
        audit.RecordSuccess("ActionCreateUser", AuditableResourceType.User, serviceUser.Subject, serviceUser.Username, new FormattedString("SuccessCreateUser", audit.GetResourceActor().DisplayName, serviceUser.Username, auditDescription.BuildCreateDescription(user)));
        return CreatedAtAction(nameof(UsersController.GetBySubject), "Users", new { subject = newUser.Subject }, DtoMappers.ToUserDto(newUser));
    }

    /// <summary>
    /// Deletes the User for the given Subject
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <response code="204">The User was found and has been deleted</response>
    /// <response code="404">No User was found for the Subject provided</response>
    public async Task<IActionResult> Delete(string subject)
    {
        return await ExecuteIdentityStoreAction(() => InternalDelete(subject),
                                                () =>
                                                {
                                                    logger.LogInformation(40010, "Deleting User Subject {SUBJECT} failed, bad request", subject);
                                                    audit.RecordFailure("ActionDeleteUser", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function deletes a user with the specified subject.
    /// </summary>
    /// <param name="subject">The subject field is a string that represents the subject (or username) of the user that needs to be
    /// deleted from GalviZa</param>
    /// <returns>
    /// IActionResult. Returns the 204 status code back to the client
    /// if successful otherwise returns the error message.
    /// </returns>
    private async Task<IActionResult> InternalDelete(string subject)
    {
        try
        {
            // Delete rights are judged on an empty User before the subject is validated or looked
            // up, not on the target user.
            IAuthorizationResult authorizationResult = await authorizationHandler.CanDelete(new User());

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteUser", AuditableResourceType.User, subject, string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            if (string.IsNullOrWhiteSpace(subject))
            {
                logger.LogError(4008, "Subject is null, Cannot delete");
                audit.RecordFailure("ActionDeleteUser", AuditableResourceType.User);
                return BadRequest("Subject Cannot be null");
            }

            // The user is loaded before deletion so that its username is still available for the
            // audit entry afterwards.
            User user = await userService.GetBySubject(subject);

            logger.LogInformation(1005, "Deleting User Subject {SUBJECT}", subject);
            await userService.Delete(user);
            logger.LogInformation(1005, "Successfully Deleted Subject {SUBJECT}", subject);
            audit.RecordSuccess("ActionDeleteUser", AuditableResourceType.User, subject, user.Username, new FormattedString("SuccessDeleteUser", audit.GetResourceActor().DisplayName, user.Username));
            return NoContent();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4006, "User is null, Cannot delete");
            audit.RecordFailure("ActionDeleteUser", AuditableResourceType.User);
            throw;
        }
    }

    /// <summary>
    /// Deletes the default user
    /// </summary>
    /// <response code="204">The User was found and has been deleted</response>
    /// <response code="404">No User was found</response>
    public async Task<IActionResult> DeleteDefaultUser()
    {
        return await ExecuteIdentityStoreAction(InternalDeleteDefaultUser,
                                                () =>
                                                {
                                                    logger.LogInformation(40010, "Deleting User Subject {SUBJECT} failed, bad request", "admin@vendor.example");
                                                    audit.RecordFailure("ActionDeleteUser", AuditableResourceType.User, "admin@vendor.example", "admin@vendor.example");
                                                }
        );
    }

    /// <summary>
    /// deletes the default user with authorization checks, logs any relevant information, and audits the action.
    /// </summary>
    /// <returns>
    /// An IActionResult is being returned. If the authorization check fails, the function
    /// returns an Unauthorized IActionResult with a failure advice message. If the deletion is
    /// successful, the function returns a NoContent IActionResult.
    /// </returns>
    private async Task<IActionResult> InternalDeleteDefaultUser()
    {
        // A missing default administrator is replaced by an empty User. Authorization can then
        // still be evaluated and produce 401 before the delete is attempted.
        User? defaultUser = await userService.GetDefaultAdministrator();

        User newDefaultUser = defaultUser ?? new User();

        IAuthorizationResult authorizationResult = await authorizationHandler.CanDelete(newDefaultUser);

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionDeleteUser", AuditableResourceType.User, "admin@vendor.example", "admin@vendor.example");
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        // Deleting the default user requires the same administrator role claim right that creating
        // it does.
        IAuthorizationResult claimAuthResult = await authorizationHandler.CanApplyClaim(newDefaultUser, new ClaimDto("role", "AdminUI Administrator"));

        if (!claimAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionDeleteUser", AuditableResourceType.User, "admin@vendor.example", "admin@vendor.example");
            return Unauthorized(claimAuthResult.FailureAdvice);
        }

        // The service locates and deletes the default user on its own. The user fetched above is
        // used only for authorization.
        await initialAdminCreationService.DeleteDefaultUser();
        logger.LogInformation(1005, "Successfully Deleted Subject {SUBJECT}", "admin@vendor.example");
        audit.RecordSuccess("ActionDeleteUser", AuditableResourceType.User, "admin@vendor.example", "admin@vendor.example", new FormattedString("SuccessDeleteUser", audit.GetResourceActor().DisplayName, "admin@vendor.example"));
        return NoContent();
    }

    /// <summary>
    /// Updates the User for the given Subject
    /// </summary>
    /// <param name="subject">the Subject</param>
    /// <param name="user">the User</param>
    /// <response code="200">The User was Updated</response>
    /// <response code="400">The User for the given Subject was invalid for any reason</response>
    public async Task<IActionResult> Update(string subject, UserDto user)
    {
        return await ExecuteIdentityStoreAction(() => InternalUpdate(subject, user),
                                                () =>
                                                {
                                                    logger.LogError(4013, "Updating User for Subject {SUBJECT} failed, bad request", subject);
                                                    audit.RecordFailure("ActionUpdateUser", AuditableResourceType.User, subject, user?.Username);
                                                }
        );
    }

    /// <summary>
    /// It updates a user in the database, checking if the user is authorized to do so, logging the
    /// process, and recording the audit trail.
    /// </summary>
    /// <param name="subject">The subject of the user to be updated.</param>
    /// <param name="UserDto">UserDto is a data transfer object that represents a user.</param>
    /// <returns>
    /// IActionResult. Returns the status code (200) back
    /// to the client with the new user details or returns an error message with the status code of 400, bad request
    /// </returns>
    private async Task<IActionResult> InternalUpdate(string subject, UserDto user)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(subject))
            {
                logger.LogError(4012, "Subject is null, Cannot Update User");
                audit.RecordFailure("ActionUpdateUser", AuditableResourceType.User);
                return BadRequest("Subject Cannot be null");
            }

            if (user == null)
            {
                logger.LogError(4011, "User is null, Cannot Update User for Subject {SUBJECT}", subject);
                audit.RecordFailure("ActionUpdateUser", AuditableResourceType.User);
                return BadRequest("UserCannot be null");
            }

            // The stored user is needed both for authorization and as the baseline for the claim
            // comparison below.
            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionUpdateUser", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // Only the claims that differ between the stored user and the update are checked. A
            // claim counts as changed when its exact type and value pair is present on one side
            // and absent on the other.
            ICollection<ClaimDto> claimsToBeProcessed = new List<ClaimDto>();

            UserDto foundUserAsInternalDto = DtoMappers.ToUserDto(foundUser);
            IList<ClaimDto> foundClientClaims = foundUserAsInternalDto.Claims;
            // A null claim list in the update is treated as empty. Every stored claim then counts
            // as removed and must pass CanApplyClaim.
            IList<ClaimDto> updatedClientClaims = user.Claims ?? new List<ClaimDto>();

            // This loop collects claims the update removes. For example, stored {role:a, dept:x}
            // and updated {role:a, dept:y} add dept:x here.
            foreach (ClaimDto foundClientClaim in foundClientClaims)
            {
                if (!updatedClientClaims.Any(x => x.Type == foundClientClaim.Type && x.Value == foundClientClaim.Value))
                {
                    claimsToBeProcessed.Add(foundClientClaim);
                }
            }

            // This loop collects claims the update adds. In the same example it adds dept:y, so
            // the check list is dept:x and dept:y, and role:a is never checked.
            foreach (ClaimDto updatedClientClaim in updatedClientClaims)
            {
                if (!foundClientClaims.Any(x => x.Type == updatedClientClaim.Type && x.Value == updatedClientClaim.Value))
                {
                    // A pair listed twice in the update and absent from the stored user is added
                    // twice and so checked twice. The result is the same.
                    claimsToBeProcessed.Add(updatedClientClaim);
                }
            }

            // The first claim that fails authorization aborts the whole update, so nothing is
            // written when any single claim change is refused.
            foreach (ClaimDto claimToBeProcessed in claimsToBeProcessed)
            {
                IAuthorizationResult authorizationResultForClaim = await authorizationHandler.CanApplyClaim(foundUser, claimToBeProcessed);

                if (!authorizationResultForClaim.IsAuthorized)
                {
                    audit.RecordUnauthorizedFailure("ActionUpdateUser", AuditableResourceType.User, subject, foundUser.Username);
                    return Unauthorized(authorizationResultForClaim.FailureAdvice);
                }
            }

            logger.LogInformation(1004, "Updating User by Subject {SUBJECT}", subject);
            // The checks above ran on the route's user, so the update is applied to that user.
            user.Subject = subject;
            User updatedUser = await userService.Update(DtoMappers.ToUser(user));
            logger.LogInformation(1004, "Successfully Updated User by Subject {SUBJECT}", subject);
            // The audit description is built from the state before the update and the requested
            // DTO, not from the stored result.
            audit.RecordSuccess("ActionUpdateUser", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessUpdateUser", audit.GetResourceActor().DisplayName, foundUser.Username, auditDescription.BuildUpdateDifferencesDescription(foundUserAsInternalDto, user)));
            return Ok(DtoMappers.ToUserDto(updatedUser));
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4011, "User is null, Cannot Update User for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionUpdateUser", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Adds the set of Roles for the User with the given Subject
    /// </summary>
    /// <param name="subject">the Subject</param>
    /// <param name="roles">the given set of Roles</param>
    /// <response code="200">The Roles for this User were added successfully</response>
    /// <response code="400">The Roles for this User were not added successfully. Probably because the User is invalid or the set of Roles is null or empty</response>
    public async Task<IActionResult> AddRoles(string subject, IList<string> roles)
    {
        return await ExecuteIdentityStoreAction(() => InternalAddRoles(subject, roles),
                                                () =>
                                                {
                                                    logger.LogError(4005, "Creating Roles failed, bad request");
                                                    audit.RecordFailure("ActionUserAssignRole", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function adds roles to a user with the given subject and checks if the user has the
    /// necessary authorization to do so.
    /// </summary>
    /// <param name="subject">The subject is a string representing the identity of the user for whom
    /// the roles are being  added. It could be a username, an email address, or any other unique
    /// identifier that is used to identify the user within the authentication and authorization
    /// system</param>
    /// <param name="IList[string]">A list of roles that need to be added to the user with the
    /// specified subject.</param>
    /// <returns>
    /// The `IActionResult` statuss codes
    /// </returns>
    private async Task<IActionResult> InternalAddRoles(string subject, IList<string> roles)
    {
        try
        {
            // Only null is rejected here. An empty or whitespace subject goes on to the lookup.
            if (subject == null)
            {
                logger.LogError(4012, "Updating Roles");
                audit.RecordFailure("ActionUserAssignRole", AuditableResourceType.User);
                return BadRequest("Subject is null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionUserAssignRole", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The role list is validated only after authorization. An unauthorized caller gets 401
            // even with no roles.
            if (roles == null || !roles.Any())
            {
                logger.LogError(4014, "No roles found, A list of roles is required");
                audit.RecordFailure("ActionUserAssignRole", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("A list of roles is required");
            }

            foreach (string role in roles)
            {
                // Each role is authorized as a role claim on a Role object named after it. The
                // target user is not part of this check.
                IAuthorizationResult authorizationResultForClaim = await authorizationHandler.CanApplyClaim(new Role
                                                                                                             {
                                                                                                                 Name = role
                                                                                                             }, new ClaimDto("role", role));

                if (!authorizationResultForClaim.IsAuthorized)
                {
                    audit.RecordUnauthorizedFailure("ActionUserAssignRole", AuditableResourceType.User, subject, foundUser.Username);
                    return Unauthorized(authorizationResultForClaim.FailureAdvice);
                }
            }

            logger.LogInformation(1003, "Creating Roles");
            await userService.AddRoles(foundUser, roles);
            logger.LogInformation(1003, "Successfully Created Roles");
            // The audit text lists the roles joined by ", ", for example "a, b" for the roles a
            // and b.
            audit.RecordSuccess("ActionUserAssignRole", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessUserAssignRole", audit.GetResourceActor().DisplayName, string.Join(", ", roles), foundUser.Username));
            return Ok();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4015, "User is null, Cannot Create Role for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionUserAssignRole", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Deletes the set of Roles for the User with the given Subject
    /// </summary>
    /// <param name="subject">the Subject</param>
    /// <param name="roles">the given set of Roles</param>
    /// <response code="200">The Roles for this User were deleted successfully</response>
    /// <response code="400">The Roles for this User were not deleted successfully. Probably because the User is invalid or the set of Roles is null or empty</response>
    public async Task<IActionResult> DeleteRoles(string subject, IList<string> roles)
    {
        return await ExecuteIdentityStoreAction(() => InternalDeleteRoles(subject, roles),
                                                () =>
                                                {
                                                    logger.LogError(40010, "Deleting Roles failed, bad request");
                                                    audit.RecordFailure("ActionUserUnassignRole", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function deletes roles for a user with authorization checks and returns the appropriate
    /// response codes.
    /// </summary>
    /// <param name="subject">The subject parameter is a string that represents the user for whom the
    /// roles are being deleted. It could be a username, email address, or any other unique identifier
    /// that is used to identify the user</param>
    /// <param name="IList[string]">A list of roles to delete for the user with the given
    /// subject.</param>
    /// <returns>
    /// The `IActionResult` statuss codes
    /// </returns>
    private async Task<IActionResult> InternalDeleteRoles(string subject, IList<string> roles)
    {
        try
        {
            if (subject == null)
            {
                logger.LogError(4008, "Subject is null");
                audit.RecordFailure("ActionUserUnassignRole", AuditableResourceType.User);
                return BadRequest("Subject is null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionUserUnassignRole", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            if (roles == null || !roles.Any())
            {
                logger.LogError(4007, "No roles found, A list of roles is required");
                audit.RecordFailure("ActionUserUnassignRole", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("A list of roles is required");
            }

            foreach (string role in roles)
            {
                // Removal uses the same per-role claim check as assignment. Refusal of any one
                // role aborts the whole removal.
                IAuthorizationResult authorizationResultForClaim = await authorizationHandler.CanApplyClaim(new Role
                                                                                                             {
                                                                                                                 Name = role
                                                                                                             }, new ClaimDto("role", role));

                if (!authorizationResultForClaim.IsAuthorized)
                {
                    audit.RecordUnauthorizedFailure("ActionUserUnassignRole", AuditableResourceType.User, subject, foundUser.Username);
                    return Unauthorized(authorizationResultForClaim.FailureAdvice);
                }
            }

            logger.LogInformation(1005, "Deleting Roles");
            await userService.DeleteRoles(foundUser, roles);
            logger.LogInformation(1005, "Successfully Deleted Roles");
            audit.RecordSuccess("ActionUserUnassignRole", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessUserUnassignRole", audit.GetResourceActor().DisplayName, string.Join(", ", roles), foundUser.Username));
            return Ok();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4006, "User is null, Cannot Delete Role for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionUserUnassignRole", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    public async Task<IActionResult> ResetMfa(string subject)
    {
        return await ExecuteIdentityStoreAction(() => InternalResetMfa(subject),
                                                () =>
                                                {
                                                    logger.LogError(4021, "Generating reset MFA token failed");
                                                    audit.RecordFailure("ActionUserResetMFA", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    private async Task<IActionResult> InternalResetMfa(string subject)
    {
        try
        {
            // This uses IsNullOrEmpty, so a whitespace subject passes and fails later in the
            // lookup.
            if (string.IsNullOrEmpty(subject))
            {
                logger.LogError(1000, "Subject is null");
                audit.RecordFailure("ActionUserResetMFA", AuditableResourceType.User);
                return BadRequest("Subject is null");
            }

            logger.LogInformation("Finding User");
            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionUserResetMFA", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            logger.LogInformation("Generating reset MFA token");

            // A successful reset returns 204. The token itself is not returned to the caller.
            await userService.ResetMFA(foundUser);
            logger.LogInformation(1000, "Generate reset MFA token successful for user: {Subject}", subject);
            audit.RecordSuccess("ActionUserResetMFA", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessResetUserMFA", audit.GetResourceActor().DisplayName, foundUser.Username));
            return NoContent();
        }
        catch (UserNotFoundException)
        {
            logger.LogInformation(4011, "User is null, Cannot Update User for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionUserResetMFA", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    public async Task<IActionResult> ResetPassword(string subject)
    {
        return await ExecuteIdentityStoreAction(() => InternalResetPassword(subject),
                                                () =>
                                                {
                                                    logger.LogError(4021, "Generating password reset token failed");
                                                    audit.RecordFailure("ActionUserResetPassword", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    private async Task<IActionResult> InternalResetPassword(string subject)
    {
        try
        {
            if (string.IsNullOrEmpty(subject))
            {
                logger.LogError(1000, "Subject is null");
                audit.RecordFailure("ActionUserResetPassword", AuditableResourceType.User);
                return BadRequest("Subject is null");
            }

            logger.LogInformation("Finding User");
            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionUserResetPassword", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            logger.LogInformation("Generating password reset token");

            // As with MFA, the reset is requested through the service and nothing is returned in
            // the response.
            await userService.ResetPassword(foundUser);
            logger.LogInformation(1000, "Generate password reset token successful for user: {Subject}", subject);
            audit.RecordSuccess("ActionUserResetPassword", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessResetUserPassword", audit.GetResourceActor().DisplayName, foundUser.Username));
            return NoContent();
        }
        catch (UserNotFoundException)
        {
            logger.LogInformation(4011, "User is null, Cannot Update User for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionUserResetPassword", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Edits the Claim for the given user Subject
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <param name="editClaimDto">the Claim Data Transfer Object</param>
    /// <response code="200">The Claim was updated successfully for the given User Subject</response>
    /// <response code="400">The Claim Data Transfer Object was invalid Possibly because it was a null or an invalid claim type was used</response>
    public async Task<IActionResult> EditClaim(string subject, EditClaimDto editClaimDto)
    {
        return await ExecuteIdentityStoreAction(() => InternalEditClaim(subject, editClaimDto),
                                                () =>
                                                {
                                                    logger.LogError(4013, "Updating Claim failed, bad request");
                                                    audit.RecordFailure("ActionEditUserClaim", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// The function updates an existing claim for a user, checking for permission and handling errors.
    /// </summary>
    /// <param name="subject">The subject parameter is a string that represents the user for whom the
    /// claim is being edited. It could be a username, email address, or any other unique identifier
    /// that is used to identify the user within the authentication and authorization system.</param>
    /// <param name="EditClaimDto">EditClaimDto is a data transfer object that holds the old and new claim.</param>
    /// <returns>
    /// an IActionResult statuss codes
    /// to the client.
    /// </returns>
    private async Task<IActionResult> InternalEditClaim(string subject, EditClaimDto editClaimDto)
    {
        try
        {
            // There is no explicit null check on the subject here; the lookup is the first step.
            // editClaimDto is dereferenced without a null check once authorization passes.
            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionEditUserClaim", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The old claim value is not validated, while the new value must be non-blank.
            if (string.IsNullOrWhiteSpace(editClaimDto.OldClaimType))
            {
                logger.LogError(4017, "Cannot Delete Claim, Old Claim Type is null");
                audit.RecordFailure("ActionEditUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("Old claim type cannot be null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(editClaimDto.NewClaimType))
            {
                logger.LogError(4019, "Cannot Delete Claim, New Claim Type is null");
                audit.RecordFailure("ActionEditUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("New claim type cannot be null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(editClaimDto.NewClaimValue))
            {
                logger.LogError(4020, "Cannot Delete Claim, New Claim Value is null");
                audit.RecordFailure("ActionEditUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("New claim value cannot be null or whitespace");
            }

            // Both the claim being replaced and its replacement must be applicable by the caller.
            // Changing a claim needs rights over both.
            IAuthorizationResult oldClaimAuthResult = await authorizationHandler.CanApplyClaim(foundUser, new ClaimDto(editClaimDto.OldClaimType, editClaimDto.OldClaimValue));

            if (!oldClaimAuthResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionEditUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return Unauthorized(oldClaimAuthResult.FailureAdvice);
            }

            IAuthorizationResult newClaimAuthResult = await authorizationHandler.CanApplyClaim(foundUser, new ClaimDto(editClaimDto.NewClaimType, editClaimDto.NewClaimValue));

            if (!newClaimAuthResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionEditUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return Unauthorized(newClaimAuthResult.FailureAdvice);
            }

            logger.LogInformation(1004, "Updating Claim");
            User updatedUser = await userService.EditClaim(foundUser, new Claim(editClaimDto.OldClaimType, editClaimDto.OldClaimValue), new Claim(editClaimDto.NewClaimType, editClaimDto.NewClaimValue));
            logger.LogInformation(1004, "Successfully Updated Claim");
            audit.RecordSuccess("ActionEditUserClaim", AuditableResourceType.User, subject, updatedUser.Username, new FormattedString("SuccessUserEditClaim", audit.GetResourceActor().DisplayName, updatedUser.Username, editClaimDto.OldClaimType, editClaimDto.OldClaimValue, editClaimDto.NewClaimType, editClaimDto.NewClaimValue));
            return Ok();
        }
        catch (UserNotFoundException)
        {
            logger.LogInformation(4011, "User is null, Cannot Update User for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionEditUserClaim", AuditableResourceType.User, subject, "");
            throw;
        }
        catch (ClaimTypeNotFoundException)
        {
            logger.LogError(4003, "ClaimType");
            audit.RecordFailure("ActionEditUserClaim", AuditableResourceType.ClaimType, editClaimDto.OldClaimType, "");
            throw;
        }
    }

    /// <summary>
    /// Deletes the Claim for the given User Subject
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <param name="claim">the Claim</param>
    /// <response code="200">The Claim was found and has been deleted</response>
    /// <response code="400">No Claim was found for the User Subject. Probably because the User is invalid or the Claim was null</response>
    /// <response code="401">The user is not authorised to perform the request</response>
    public async Task<IActionResult> DeleteClaim(string subject, ClaimDto claim)
    {
        return await ExecuteIdentityStoreAction(() => InternalDeleteClaim(subject, claim),
                                                () =>
                                                {
                                                    logger.LogError(40010, "Deleting Claim failed, bad request");
                                                    audit.RecordFailure("ActionDeleteUserClaim", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function deletes a user's claim after authorization and logging checks.
    /// </summary>
    /// <param name="subject">The subject parameter is a string that represents the user for whom the
    /// claim is being deleted. It could be a username, email address, or any other unique identifier
    /// that is used to identify the user</param>
    /// <param name="claim">ClaimDto object containing the details of the claim to be deleted</param>
    /// <returns>
    /// The function `InternalDeleteClaim` returns an `IActionResult`. `IActionResult status code (200) back
    /// to the client to indicate success or an error message with the status code of 400, bad
    /// request or if unauthorised 401.
    /// </returns>
    private async Task<IActionResult> InternalDeleteClaim(string subject, ClaimDto claim)
    {
        try
        {
            if (subject == null)
            {
                audit.RecordFailure("ActionDeleteUserClaim", AuditableResourceType.User);
                logger.LogError(4012, "User");
                return BadRequest("Subject is null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteUserClaim", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The claim is validated after the user-level authorization, so an unauthorized caller
            // gets 401 for a null claim too.
            if (claim == null)
            {
                logger.LogError(4009, "Claim is nullCannot create");
                audit.RecordFailure("ActionDeleteUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("A list of roles is required");
            }

            IAuthorizationResult authorizationResultForClaim = await authorizationHandler.CanApplyClaim(foundUser, claim);

            if (!authorizationResultForClaim.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return Unauthorized(authorizationResultForClaim.FailureAdvice);
            }

            logger.LogInformation(1005, "Deleting Claim");
            await userService.DeleteClaim(foundUser, DtoMappers.ToClaim(claim));
            logger.LogInformation(1005, "Successfully Deleted Claim");
            audit.RecordSuccess("ActionDeleteUserClaim", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessUserDeleteClaim", audit.GetResourceActor().DisplayName, claim.Type, claim.Value, foundUser.Username));
            return Ok();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4006, "User is null, Cannot Delete Claim for Subject {SUBJECT}", subject);
            audit.RecordFailure("ActionDeleteUserClaim", AuditableResourceType.User, subject, "");
            throw;
        }
        catch (ClaimTypeNotFoundException)
        {
            logger.LogError(4003, "ClaimType");
            // claim may be null here, hence the null-conditional access.
            audit.RecordFailure("ActionDeleteUserClaim", AuditableResourceType.ClaimType, claim?.Type, "");
            throw;
        }
    }

    /// <summary>
    /// Adds a Claim to the Users Claim can either be applied successfully, the response
    /// will be a 200 (Ok) but if the User with the given Subject can not be found or the
    /// given claim can not be found or is null an appropriate status code will be returned.
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <param name="claim">the Claim</param>
    /// <response code="200">The Claim was applied successfully to the User with the given Subject</response>
    /// <response code="400">Either the User with the given Subject could not be found or the given Claim could not be found or was null</response>
    /// <response code="401">The user is not authorised to perform the request</response>
    public async Task<IActionResult> AddClaim(string subject, ClaimDto claim)
    {
        return await ExecuteIdentityStoreAction(() => InternalAddClaim(subject, claim),
                                                () =>
                                                {
                                                    logger.LogError(4005, "Creating Claim failed, bad request");
                                                    audit.RecordFailure("ActionAddUserClaim", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function adds a claim to a user, checks if the user is authorized to do so, and logs
    /// the action.
    /// </summary>
    /// <param name="subject">The subject parameter is a string that represents the user for whom the
    /// claim is being added. It could be a username, email address, or any other unique identifier
    /// that is used to identify the user</param>
    /// <param name="claim">The claim parameter is an instance of the ClaimDto class, which holds
    /// the claim type and value.</param>
    /// <returns>status code (200) back
    /// to the client to indicate success, otherwise either 400, 401, 404 will be returned as appropriate.
    /// </returns>
    private async Task<IActionResult> InternalAddClaim(string subject, ClaimDto claim)
    {
        try
        {
            if (subject == null)
            {
                logger.LogError(4012, "Creating Claim failed, bad request");
                audit.RecordFailure("ActionAddUserClaim", AuditableResourceType.User);
                return BadRequest("Subject is null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionAddUserClaim", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The claim-level check runs only after the caller has passed the general update check
            // on the user.
            if (claim == null)
            {
                logger.LogError(4016, "Claim is nullCannot create");
                audit.RecordFailure("ActionAddUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("A Claim is required");
            }

            IAuthorizationResult claimAuthResult = await authorizationHandler.CanApplyClaim(foundUser, claim);

            if (!claimAuthResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionAddUserClaim", AuditableResourceType.User, subject, foundUser.Username);
                return Unauthorized(claimAuthResult.FailureAdvice);
            }

            logger.LogInformation(1003, "Creating Claim");
            await userService.AddClaim(foundUser, DtoMappers.ToClaim(claim));
            logger.LogInformation(1003, "Successfully Created Claim");
            audit.RecordSuccess("ActionAddUserClaim", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessUserAddClaim", audit.GetResourceActor().DisplayName, claim.Type, claim.Value, foundUser.Username));
            return Ok();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4015, "Cannot find User with Subject: {SUBJECT}", subject);
            audit.RecordFailure("ActionAddUserClaim", AuditableResourceType.User, subject, "");
            throw;
        }
        catch (ClaimTypeNotFoundException)
        {
            logger.LogError(4003, "ClaimType");
            // claim may be null here, hence the null-conditional access.
            audit.RecordFailure("ActionAddUserClaim", AuditableResourceType.ClaimType, claim?.Type, "");
            throw;
        }
    }

    /// <summary>
    /// Gets the User for the given identifier
    /// </summary>
    /// <param name="identifier">The Subject or Username identifier</param>
    /// <param name="byUsername">A boolean indicating whether the identifier is the Subject or Username</param>
    /// <response code="200">The User object that represents the User with the given identifier</response>
    /// <response code="404">No User was found for the identifier provided</response>
    public async Task<IActionResult> GetByIdentifier(string identifier, bool byUsername = false)
    {
        return await ExecuteIdentityStoreAction(() => InternalGetByIdentifier(identifier, byUsername),
                                                () =>
                                                {
                                                    string auditAction = byUsername ? "ActionGetUserByUsername" : "ActionGetUserBySubject";
                                                    logger.LogError(4002, byUsername ? "User is null, Cannot get by Username {USERNAME}" : "User is null, Cannot get by Subject {SUBJECT}", identifier);
                                                    audit.RecordFailure(auditAction, AuditableResourceType.User, byUsername ? "" : identifier, byUsername ? identifier : "");
                                                }
        );
    }

    /// <summary>
    /// This function retrieves a user by their identifier (subject or username) and returns it as a
    /// DTO, with authorization and error handling.
    /// </summary>
    /// <param name="identifier">The identifier parameter is a string that represents either the user's
    /// subject or username, depending on the value of the byUsername parameter. It is used to search
    /// for a user in the system.</param>
    /// <param name="byUsername">byUsername is a boolean parameter that determines whether the
    /// identifier is a username or a subject (a unique identifier for a user). If byUsername is true,
    /// the function will search for a user by their username, otherwise it will search for a user by
    /// their subject. </param>
    /// <returns>
    /// Task. Returns the status code (200) back
    /// to the client or an error message with the status code of 400, bad request
    /// </returns>
    private async Task<IActionResult> InternalGetByIdentifier(string identifier, bool byUsername = false)
    {
        string identifierName = byUsername ? "Username" : "Subject";
        string auditActions = byUsername ? "ActionGetUserByUsername" : "ActionGetUserBySubject";

        try
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                string reason = byUsername ? "Username Cannot be null" : "Subject Cannot be null";
                logger.LogError(4001, reason);
                audit.RecordFailure(auditActions, AuditableResourceType.User);
                return BadRequest(reason);
            }

            logger.LogInformation(1002, "Finding User by {IdentifierName} {Identifier}", identifierName, identifier);

            // The lookup failure is held back rather than thrown at once. The authorization check
            // then runs first, so a caller without view rights gets 401 whether or not the user
            // exists.
            Exception? failedToGetUser = null;
            User? user;
            try
            {
                // A failed lookup by username or by subject follows the same path, since any
                // exception is captured, not only UserNotFoundException.
                user = byUsername ? await userService.GetByUserName(identifier) : await userService.GetBySubject(identifier);
            }
            catch (Exception ex)
            {
                // An empty User stands in for the failed lookup so that CanView still has an
                // object to judge.
                user = new();
                failedToGetUser = ex;
            }

            // The empty-User fallback also covers a service that returns null without throwing.
            IAuthorizationResult authorizationResult = await authorizationHandler.CanView(user ?? new());

            if (!authorizationResult.IsAuthorized)
            {
                // The audit identifiers fall back to the raw identifier in the slot that matches
                // its kind. A username search fills the username slot and leaves the subject
                // empty; a subject search does the reverse.
                audit.RecordUnauthorizedFailure(auditActions, AuditableResourceType.User, user?.Subject ?? (byUsername ? string.Empty : identifier), user?.Username ?? (byUsername ? identifier : string.Empty));

                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The captured exception is rethrown only after authorization passes. A
            // UserNotFoundException then reaches the catch below and is audited there.
            if (failedToGetUser != null)
            {
                // Rethrowing with "throw failedToGetUser" restarts the stack trace at this line.
                throw failedToGetUser;
            }

            logger.LogInformation(1002, "Successfully Retrieved item by {IdentifierName} {Identifier}", identifierName, identifier);

            audit.RecordSuccess(auditActions,
                                AuditableResourceType.User,
                                user?.Subject ?? (byUsername ? string.Empty : identifier),
                                user?.Username ?? (byUsername ? identifier : string.Empty),
                                new FormattedString("SuccessGetUserByIdentifier", audit.GetResourceActor().DisplayName, user?.Username));

            UserDto userDto = DtoMappers.ToUserDto(user);
            return Ok(userDto);
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with {IdentifierName}: {SUBJECT}", identifierName, identifier);
            audit.RecordFailure(auditActions, AuditableResourceType.User, identifier, "");
            throw;
        }
    }

    /// <summary>
    /// Gets the User with the set of roles for the given search criteria
    /// </summary>
    /// <param name="page">the Page number, used to construct the <see cref="PagedResult{T}" /></param>
    /// <param name="pageSize">the Page size, the number of results per page</param>
    /// <param name="state">the State</param>
    /// <param name="query">the search criteria</param>
    /// <param name="advancedFilters">A base64 JSON encoded string of Advanced Filters</param>
    /// <response code="200">The User objects were returned</response>
    /// <response code="404">No User objects were found for the given search criteria</response>
    public async Task<IActionResult> GetLightWeight(int page = 0, int pageSize = 25, string? state = null, string? query = null, string? advancedFilters = null)
    {
        return await ExecuteIdentityStoreAction(() => InternalGetLightWeight(page, pageSize, state, query, advancedFilters),
                                                () =>
                                                {
                                                    logger.LogError(1001, "Unhandled exception in GetLightweight");
                                                    audit.RecordFailure("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
                                                }
        );
    }

    /// <summary>
    /// This function retrieves light weight user information based on search criteria and returns it
    /// as a paged result.
    /// </summary>
    /// <param name="page">The page number to retrieve from the search results.</param>
    /// <param name="pageSize">The maximum number of users to retrieve per page.</param>
    /// <param name="state">The state of the user being searched for, as a string. This parameter is optional and may be left null to
    /// indicate that all states should be searched.</param>
    /// <param name="query">The search query used to search for users. This parameter is optional and may be left null to indicate
    /// that all users should be returned.</param>
    /// <param name="advancedFilters">A string that contains any advanced filters to be applied to query.</param>
    /// <returns>
    /// The result is a `Task<IActionResult>` object. Returns the status code (200) back
    /// to the client along with the paged result of `UserLightWeightDto` objects or an error message with the status code of 400, bad request.
    /// </returns>
    private async Task<IActionResult> InternalGetLightWeight(int page = 0,
                                                             int pageSize = 25,
                                                             string? state = null,
                                                             string? query = null,
                                                             string? advancedFilters = null)
    {
        // This follows the same deferred-failure pattern as the single-user lookup. Authorization
        // is decided before any search error is raised.
        Exception? failedToGetUser = null;
        PagedResult<User> searchResult;
        try
        {
            searchResult = await userService.Get(new(page, pageSize), query, new(state), new(advancedFilters));
        }
        catch (Exception ex)
        {
            // An empty result list lets FirstOrDefault below yield null, so CanView falls back to
            // an empty User.
            searchResult = new()
            {
                Results = new List<User>()
            };

            failedToGetUser = ex;
        }

        // Authorization is judged on the first user of the page only. For an empty page it is
        // judged on an empty User.
        IAuthorizationResult authorizationResult = await authorizationHandler.CanView(searchResult.Results.FirstOrDefault() ?? new());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordFailure("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("FailureUnauthorized", audit.GetResourceActor().DisplayName));

            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (failedToGetUser != null)
        {
            throw failedToGetUser;
        }

        // A null query is audited as a plain listing. Any non-null query, including an empty
        // string, is audited as a search and carries the query text.
        if (query == null)
        {
            audit.RecordSuccess("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUser", audit.GetResourceActor().DisplayName));
        }
        else
        {
            audit.RecordSuccess("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUserByCriteria", audit.GetResourceActor().DisplayName, query));
        }

        // Paging metadata is copied unchanged from the service result. Only the items are mapped
        // to the lightweight DTO.
        return new OkObjectResult(new PagedResult<UserLightWeightDto>
                                  {
                                      PageCount = searchResult.PageCount,
                                      TotalCount = searchResult.TotalCount,
                                      CurrentPage = searchResult.CurrentPage,
                                      PageSize = searchResult.PageSize,
                                      Results = searchResult.Results.Select(x => DtoMappers.ToUserLightWeightDto(x))
                                                             .ToList(),
                                      IsSorted = searchResult.IsSorted
                                  });
    }

    /// <summary>
    /// Gets the User with the set of roles for the given search criteria
    /// </summary>
    /// <param name="page">the Page number, used to construct the <see cref="PagedResult{T}" /></param>
    /// <param name="pageSize">the Page size, the number of results per page</param>
    /// <param name="state">the State</param>
    /// <param name="query">the search criteria</param>
    /// <response code="200">The User objects were returned</response>
    /// <response code="404">No User objects were found for the given search criteria</response>
    public async Task<IActionResult> GetWithClaimsAndRoles(int page = 0,
                                                           int pageSize = 25,
                                                           string? state = null,
                                                           string? query = null,
                                                           string? advancedFilters = null)
    {
        return await ExecuteIdentityStoreAction(() => InternalGetWithClaimsAndRoles(page, pageSize, state, query, advancedFilters),
                                                () =>
                                                {
                                                    logger.LogError(1001, "Unhandled exception in Get");
                                                    audit.RecordFailure("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
                                                }
        );
    }

    /// <summary>
    /// This function retrieves users with their associated roles and claims, and returns a paged
    /// result.
    /// </summary>
    /// <param name="page">The page number to retrieve from the search results.</param>
    /// <param name="pageSize">The number of users to return per page.</param>
    /// <param name="state">The state of the user being searched for, as a string. This parameter is optional and may be null to indicate
    /// that all states should be searched.</param>
    /// <param name="query">The search query used to search for users. This parameter is optional and may be left null to indicate
    /// that all users should be returned.</param>
    /// <param name="advancedFilters">A string that contains any advanced filters to be applied to query.</param>
    /// <returns>
    /// The result is a `Task<IActionResult>` object. Returns the status code (200) back
    /// to the client over with the `PagedResult<UserDto>` object or an error message with the status code of 400, bad request.
    /// </returns>
    private async Task<IActionResult> InternalGetWithClaimsAndRoles(int page = 0,
                                                                    int pageSize = 25,
                                                                    string? state = null,
                                                                    string? query = null,
                                                                    string? advancedFilters = null)
    {
        // This has the same deferred-failure ordering as InternalGetLightWeight. The search error
        // surfaces only after CanView passes.
        Exception? failedToGetUser = null;
        PagedResult<User> searchResult;
        try
        {
            searchResult = await userService.GetWithClaimsAndRoles(new(page, pageSize), query, new(state), new(advancedFilters));
        }
        catch (Exception ex)
        {
            searchResult = new()
            {
                Results = new List<User>()
            };

            failedToGetUser = ex;
        }

        // Results is read null-conditionally here. A null list from the service then falls back to
        // an empty User instead of throwing.
        IAuthorizationResult authorizationResult = await authorizationHandler.CanView(searchResult.Results?.FirstOrDefault() ?? new());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordFailure("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("FailureUnauthorized", audit.GetResourceActor().DisplayName));

            return Unauthorized(authorizationResult.FailureAdvice);
        }

        if (failedToGetUser != null)
        {
            throw failedToGetUser;
        }

        if (query == null)
        {
            audit.RecordSuccess("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUser", audit.GetResourceActor().DisplayName));
        }
        else
        {
            audit.RecordSuccess("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUserByCriteria", audit.GetResourceActor().DisplayName, query));
        }

        PagedResult<UserDto> result = new()
                                      {
                                          PageCount = searchResult.PageCount,
                                          TotalCount = searchResult.TotalCount,
                                          CurrentPage = searchResult.CurrentPage,
                                          PageSize = searchResult.PageSize,
                                          Results = searchResult.Results?.Select(user => DtoMappers.ToUserDto(user))
                                                                .ToList() ??
                                                    new List<UserDto>(),
                                          IsSorted = searchResult.IsSorted
                                      };

        return new OkObjectResult(result);
    }

    /// <summary>
    /// Gets the light weight Users within the given Role
    /// </summary>
    /// <param name="roleId">the Role</param>
    /// <param name="page">the Page number, used to construct the <see cref="PagedResult{T}" /></param>
    /// <param name="pageSize">the Page size, the number of results per page</param>
    /// <param name="searchTerm">A string containing a search term.</param>
    /// <response code="200">The User objects were returned for the given Role</response>
    /// <response code="400">The User object was null. Probably because an empty or invalid Role Id was passed</response>
    /// <response code="404">No User objects were found for the Role Id provided</response>
    public async Task<IActionResult> GetUsersInRole(string? roleId = null, int page = 0, int pageSize = 25, string? searchTerm = null, string? state = null)
    {
        return await ExecuteIdentityStoreAction(() => InternalGetUsersInRole(roleId, page, pageSize, searchTerm, state),
                                                () =>
                                                {
                                                    logger.LogError(1001, "Unhandled exception in GetLightweightIsInRole");
                                                    audit.RecordFailure("ActionGetUserIsInRole", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
                                                }
        );
    }

    /// <summary>
    /// The function retrieves a paginated list of users who are either a member of a role or not, and
    /// returns the result as an Action result.
    /// </summary>
    /// <returns>
    ///  IActionResult Status Code.
    /// </returns>
    private async Task<IActionResult> InternalGetUsersInRole(string? roleId, int page = 0, int pageSize = 25, string? searchTerm = null, string? state = null)
    {
        try
        {
            // An empty role id is refused with 400 and no body.
            if (string.IsNullOrEmpty(roleId))
            {
                logger.LogError(4022, "Getting Users in Role, Role is is null");
                audit.RecordFailure("ActionGetUserIsInRole", AuditableResourceType.User);
                return BadRequest();
            }

            // This uses the same deferred-failure pattern as the user lookups, so role view rights
            // are decided before a lookup error surfaces.
            Exception? failedToGetRole = null;
            Role foundRole;
            try
            {
                RoleWithClaims? role = await roleService.GetById(roleId);
                // A null role becomes an empty Role. Its Id is what the member search below
                // receives.
                foundRole = role ?? new Role();
            }
            catch (Exception ex)
            {
                foundRole = new();
                failedToGetRole = ex;
            }

            IAuthorizationResult authorizationResult = await authorizationHandler.CanView(foundRole);

            if (!authorizationResult.IsAuthorized)
            {
                // When the role was not found, the audit records the requested id with an empty
                // name.
                audit.RecordUnauthorizedFailure("ActionGetUserIsInRole", AuditableResourceType.Role, roleId, foundRole.Name ?? string.Empty);

                return Unauthorized(authorizationResult.FailureAdvice);
            }

            if (failedToGetRole != null)
            {
                throw failedToGetRole;
            }

            Pagination pagination = new(page, pageSize);

            PagedResult<LightweightUserIsInRole> users = await userService.FindFastIsInRole(pagination, new(state), foundRole.Id, searchTerm);

            // A second check judges view rights on the first returned member, or on an empty one
            // for an empty page.
            LightweightUserIsInRole returnedUser = users.Results.FirstOrDefault() ?? new();

            authorizationResult = await authorizationHandler.CanView(returnedUser);

            if (!authorizationResult.IsAuthorized)
            {
                // This refusal is audited under the user listing action, not the role action.
                audit.RecordUnauthorizedFailure("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            audit.RecordSuccess("ActionGetUser", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUserIsInRole", audit.GetResourceActor().DisplayName, foundRole.Name));

            return new OkObjectResult(new PagedResult<UserLightweightIsInRoleDto>
                                      {
                                          CurrentPage = users.CurrentPage,
                                          IsSorted = users.IsSorted,
                                          PageCount = users.PageCount,
                                          PageSize = users.PageSize,
                                          Results = users.Results.Select(user => DtoMappers.ToUserLightweightIsInRoleDto(user)).ToList(),
                                          TotalCount = users.TotalCount
                                      });
        }
        catch (RoleNotFoundException)
        {
            // A RoleNotFoundException rethrown from the deferred lookup is audited here against
            // the Role resource and then rethrown.
            logger.LogError(4022, "Getting Users in Role, Role is is null");
            audit.RecordFailure("ActionGetUsersByRole", AuditableResourceType.Role, roleId, "");
            throw;
        }
    }

    /// <summary>
    /// Revokes all ApplicationClients from the User's Grants
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <response code="204">The ApplicationClients were successfully removed</response>
    /// <response code="400">The User was invalid for any reason</response>
    public async Task<IActionResult> RevokeAllUserGrants(string subject)
    {
        return await ExecuteIdentityStoreAction(() => InternalRevokeAllUserGrants(subject),
                                                () =>
                                                {
                                                    logger.LogError(4013, "Cannot Revoke User {ID}, bad request for Subject {SUBJECT}", string.Empty, subject);
                                                    audit.RecordFailure("ActionUserRevokeAllClients", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function revokes all user grants, logs the result, records it in an audit, and returns a
    /// response.
    /// </summary>
    /// <param name="subject">The subject of the user for which all user grants need to be revoked.</param>
    /// <returns>
    /// an `IActionResult` status code of 204 (No Content) back
    /// to the client otherwise 4xx status codes can be returned if there are validation issues and error messages
    /// </returns>
    private async Task<IActionResult> InternalRevokeAllUserGrants(string subject)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(subject))
            {
                audit.RecordFailure("ActionUserRevokeAllClients", AuditableResourceType.User);
                // The shared helper logs the failure and returns the 400. The audit entry is
                // written here, before it.
                return CannotUpdateItemSubjectIsNull(subject);
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionUserRevokeAllClients", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            logger.LogInformation(1004, "Revoking User for Subject {SUBJECT}", subject);
            // Grants are revoked by subject. The fetched user serves only authorization and audit
            // names.
            IdentityResult result = await grantService.RevokeAll(subject);
            if (!result.Succeeded)
            {
                logger.LogError(4013, "Cannot Revoke User {ID}, bad request for Subject {SUBJECT}", foundUser.Username, subject);
                audit.RecordFailure("ActionUserRevokeAllClients", AuditableResourceType.User, subject, foundUser.Username);
                // An unsuccessful IdentityResult becomes 400 with its errors converted to text.
                return BadRequest(result.Errors.ConvertToString());
            }

            logger.LogInformation(1004, "Successfully Revoked User for Subject {SUBJECT}", subject);
            audit.RecordSuccess("ActionUserRevokeAllClients", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessRevokeAllClientsFromUser", audit.GetResourceActor().DisplayName, foundUser.Username));
            return NoContent();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with Subject: {SUBJECT}", subject);
            audit.RecordFailure("ActionUserRevokeAllClients", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Revokes the UserGrant for the User with the given Subject and Client Id
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <param name="clientId">the Client Id</param>
    /// <response code="204">The UserGrant for the User with the given Subject and Client Id was removed successfully</response>
    /// <response code="400">The User was invalid for any reason</response>
    public async Task<IActionResult> RevokeUserGrantToClient(string subject, string clientId)
    {
        return await ExecuteIdentityStoreAction(() => InternalRevokeUserGrantToClient(subject, clientId),
                                                () =>
                                                {
                                                    logger.LogError(4013, "Cannot Revoke User {ID}, bad request for Subject {SUBJECT}, Client {CLIENTID}", string.Empty, subject, clientId);
                                                    audit.RecordFailure("ActionUserRevokeClient", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// This function revokes a user's grant to a client application and returns an appropriate
    /// response based on the success or failure of the operation.
    /// </summary>
    /// <param name="subject">The subject of the user whose grant to a client needs to be revoked.</param>
    /// <param name="clientId">The client ID is a unique identifier for the client application.</param>
    /// <returns>
    /// an `IActionResult` with status code of 204 (No Content) back
    /// to the client or an error message and status code of 400
    /// </returns>
    private async Task<IActionResult> InternalRevokeUserGrantToClient(string subject, string clientId)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(subject))
            {
                audit.RecordFailure("ActionUserRevokeClient", AuditableResourceType.User);
                return CannotUpdateItemSubjectIsNull(subject);
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                // An authorization failure here is audited under the revoke-all action name.
                audit.RecordUnauthorizedFailure("ActionUserRevokeAllClients", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            logger.LogInformation(1004, "Revoking User Client for Subject {SUBJECT}", subject);
            // clientId is passed to the service without validation in this method.
            IdentityResult result = await grantService.RevokeClient(subject, clientId);
            if (!result.Succeeded)
            {
                logger.LogError(4013, "Cannot Revoke User {ID}, bad request for Subject {SUBJECT}, Client {CLIENTID}", foundUser.Username, subject, clientId);
                audit.RecordFailure("ActionUserRevokeClient", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest(result.Errors.ConvertToString());
            }

            logger.LogInformation(1004, "Successfully Revoked User by Client for Subject {SUBJECT}, Client {CLIENTID}", subject, clientId);
            audit.RecordSuccess("ActionUserRevokeClient", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessRevokeClientFromUser", audit.GetResourceActor().DisplayName, clientId, foundUser.Username));
            return NoContent();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with Subject: {SUBJECT}", subject);
            audit.RecordFailure("ActionUserRevokeClient", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Deletes the user login for the given subject.
    /// </summary>
    /// <param name="subject">The user subject</param>
    /// <param name="userLogin">UserLogin</param>
    /// <response code="200">The provider and user were removed successfully</response>
    /// <response code="400">The subject is invalid for any reason</response>
    public async Task<IActionResult> DeleteUserLogins(string subject, UserLoginDto userLogin)
    {
        return await ExecuteIdentityStoreAction(() => InternalDeleteUserLogins(subject, userLogin),
                                                () =>
                                                {
                                                    audit.RecordFailure("ActionDeleteUserLogin", AuditableResourceType.User);
                                                }
        );
    }

    /// <summary>
    /// The function deletes a user's login information based on their subject and provider key.
    /// </summary>
    /// <param name="subject">The subject is a string that represents the user's identifier. It could
    /// be a username, email address, or any other unique identifier that is used to identify the
    /// user.</param>
    /// <param name="UserLoginDto">UserLoginDto is a data transfer object that holds the login provider
    /// and provider key of the login to delete.</param>
    /// <returns>
    /// The function `InternalDeleteUserLogins` returns an `IActionResult statuss codes
    /// </returns>
    private async Task<IActionResult> InternalDeleteUserLogins(string subject, UserLoginDto userLogin)
    {
        try
        {
            if (string.IsNullOrEmpty(subject))
            {
                audit.RecordFailure("ActionDeleteUserLogin", AuditableResourceType.User);
                logger.LogError("Subject is null");
                return BadRequest("Subject is null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanUpdate(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteUserLogin", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The login DTO is checked only after the user lookup and authorization.
            if (userLogin == null)
            {
                audit.RecordFailure("ActionDeleteUserLogin", AuditableResourceType.User, subject, foundUser.Username);
                return BadRequest("Subject is null");
            }

            // The login is removed by provider and key for this subject. The service call's result
            // is not inspected.
            await userService.DeleteUserLogin(subject, userLogin.LoginProvider, userLogin.ProviderKey);
            audit.RecordSuccess("ActionDeleteUserLogin", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessDeleteUserLogin", audit.GetResourceActor().DisplayName, foundUser.Username));
            return NoContent();
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with Subject: {SUBJECT}", subject);
            audit.RecordFailure("ActionDeleteUserLogin", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Gets the User Login associated with the given Subject (User Id)
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <response code="200">the User Login/logins found for this User</response>
    /// <response code="400">the User was invalid for any reason</response>
    public async Task<IActionResult> GetUserLogins(string subject)
    {
        return await ExecuteIdentityStoreAction(() => InternalGetUserLogins(subject),
                                                () =>
                                                {
                                                    audit.RecordFailure("ActionGetUserLogins", AuditableResourceType.User);
                                                }
        );
    }

    /// <summary>
    /// This function retrieves user login information based on a user's subject ID.
    /// </summary>
    /// <param name="subject">The subject parameter is a string that represents the user's unique
    /// identifier. It is used to retrieve the login information associated with that user.</param>
    /// <returns>
    /// IActionResult. Returns the status code (200) back
    /// to the client or an error message with the status code of 400, bad request
    /// </returns>
    private async Task<IActionResult> InternalGetUserLogins(string subject)
    {
        try
        {
            if (string.IsNullOrEmpty(subject))
            {
                logger.LogError("Subject is null");
                audit.RecordFailure("ActionGetUserLogins", AuditableResourceType.User);
                return BadRequest("Subject is null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanView(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetUserLogins", AuditableResourceType.User, subject, foundUser.Username ?? string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // Logins are read by subject directly. The lookup above only establishes that the user
            // exists and that view rights hold.
            IList<UserLoginInfo> userLogins = await userService.GetUserLogins(subject);

            audit.RecordSuccess("ActionGetUserLogins", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessGetUserLogins", audit.GetResourceActor().DisplayName, foundUser.Username));

            return Ok(userLogins);
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with Subject: {SUBJECT}", subject);
            audit.RecordFailure("ActionGetUserLogins", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Gets the Consents associated with the given Subject (User Id)
    /// </summary>
    /// <param name="subject">the User Subject</param>
    /// <response code="200">the Consents found for this User</response>
    /// <response code="400">the User was invalid for any reason</response>
    public async Task<IActionResult> GetUserApplications(string subject)
    {
        return await ExecuteIdentityStoreAction(() => InternalGetUserApplications(subject),
                                                () =>
                                                {
                                                    audit.RecordFailure("ActionGetUserApps", AuditableResourceType.User);
                                                }
        );
    }

    /// <summary>
    /// This function retrieves the applications associated with a user based on their subject and
    /// returns the result.
    /// </summary>
    /// <param name="subject">The subject is a string that represents the user's unique identifier. It
    /// could be a username, email address, or any other unique identifier used to identify the
    /// user.</param>
    /// <returns>
    /// IActionResult. Returns the status code (200) back
    /// to the client or an error message with the status code of 400, bad request
    /// </returns>
    private async Task<IActionResult> InternalGetUserApplications(string subject)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(subject))
            {
                logger.LogError(4001, "Cannot Get Apps, Subject is null");
                audit.RecordFailure("ActionGetUserApps", AuditableResourceType.User);
                return BadRequest("Subject Cannot be null");
            }

            User foundUser = await FindUser(subject);

            IAuthorizationResult authorizationResult = await authorizationHandler.CanView(foundUser);

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetUserApps", AuditableResourceType.User, subject, foundUser.Username ?? "");
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            logger.LogInformation(1002, "Getting Apps");
            // Consents are mapped to DTOs before return, so the service entities are not exposed.
            IList<Consent> consents = await grantService.GetConsentForSubject(subject);
            logger.LogInformation(1002, "Successfully Retrieved Apps for Subject {SUBJECT}", subject);

            audit.RecordSuccess("ActionGetUserApps", AuditableResourceType.User, subject, foundUser.Username, new FormattedString("SuccessGetUserApps", audit.GetResourceActor().DisplayName, foundUser.Username));
            return Ok(consents.Select(x => DtoMappers.ToConsentDto(x))
                              .ToList());
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with Subject: {SUBJECT}", subject);
            audit.RecordFailure("ActionGetUserApps", AuditableResourceType.User, subject, "");
            throw;
        }
    }

    /// <summary>
    /// Merge the user
    /// </summary>
    /// <param name="subject">The Subject</param>
    /// <param name="mergeUserDto">MergeUserDto</param>
    /// <response code="200">merged user</response>
    /// <response code="400">The Bad Request</response>
    public async Task<IActionResult> Merge(string subject, MergeUserDto mergeUserDto)
    {
        return await ExecuteIdentityStoreAction(() => InternalMerge(subject, mergeUserDto),
                                                () =>
                                                {
                                                    logger.LogError(4013, "failed to Merge Subject {SUBJECT1} into Subject {SUBJECT2}", subject, mergeUserDto.DestinationUserId);
                                                    audit.RecordFailure("ActionMergeUsers", AuditableResourceType.User, subject, subject);
                                                }
        );
    }

    /// <summary>
    /// Merges the source user with the target user
    /// </summary>
    /// <param name="subject">The user subject to merge into</param>
    /// <param name="mergeUserDto">MergeUserDto</param>
    /// <returns>An ActionResult containing the task status code</returns>
    private async Task<IActionResult> InternalMerge(string subject, MergeUserDto mergeUserDto)
    {
        // subject names the source user whose data is merged into DestinationUserId.
        if (string.IsNullOrWhiteSpace(subject))
        {
            logger.LogError(4001, "Cannot Merge Users, Subject is null");
            audit.RecordFailure("ActionMergeUsers", AuditableResourceType.User);
            return BadRequest("Subject Cannot be null");
        }

        User sourceUser;

        // The source lookup has its own catch so that its failure is audited as a merge failure
        // before rethrow.
        try
        {
            sourceUser = await FindUser(subject);
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot Merge Users, Subject is null");
            audit.RecordFailure("ActionMergeUsers", AuditableResourceType.User, subject, "");
            throw;
        }

        // The source needs delete rights, since merging it away counts as deleting it. The
        // destination needs only update rights.
        IAuthorizationResult authorizationResult = await authorizationHandler.CanDelete(sourceUser);

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionMergeUsers", AuditableResourceType.User, subject, sourceUser.Username ?? "");
            return Unauthorized(authorizationResult.FailureAdvice);
        }

        User destinationUser;

        try
        {
            // mergeUserDto is dereferenced here without a null check.
            destinationUser = await FindUser(mergeUserDto.DestinationUserId);
        }
        catch (UserNotFoundException)
        {
            logger.LogError(4002, "Cannot find User with Subject: {SUBJECT}", mergeUserDto.DestinationUserId);
            audit.RecordFailure("ActionGetUserApps", AuditableResourceType.User, mergeUserDto.DestinationUserId, "");
            throw;
        }

        IAuthorizationResult authorizationResultOnDestination = await authorizationHandler.CanUpdate(destinationUser);

        if (!authorizationResultOnDestination.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionMergeUsers", AuditableResourceType.User, subject, destinationUser.Username ?? "");
            return Unauthorized(authorizationResultOnDestination.FailureAdvice);
        }

        logger.LogInformation(1004, "Merging Users");
        // The service receives the subject and the DTO, not the users loaded above. Those serve
        // only authorization and auditing.
        MergeUserResult result = await mergeUserService.MergeUser(subject, mergeUserDto);

        // A failed merge result becomes 400 with the service's error message. Exceptions go to the
        // wrapper.
        if (!result.Succeeded)
        {
            logger.LogError(4013, "failed to Merge Subject {SUBJECT1} into Subject {SUBJECT2}", sourceUser.Subject, destinationUser.Subject);
            audit.RecordFailure("ActionMergeUsers", AuditableResourceType.User, subject, sourceUser.Username, new FormattedString("FailureMergeUser", audit.GetResourceActor().DisplayName, sourceUser.Username, result.ErrorMessage));
            return BadRequest(result.ErrorMessage);
        }

        logger.LogInformation(1004, "Successfully Merge Users {SUBJECT1} into Users {SUBJECT2}", sourceUser.Subject, destinationUser.Subject);
        audit.RecordSuccess("ActionMergeUsers", AuditableResourceType.User, subject, sourceUser.Username, new FormattedString("SuccessMergeUser", audit.GetResourceActor().DisplayName, sourceUser.Username));
        return Ok();
    }

    public Task<IActionResult> ImportFromCsv(IFormFile file)
    {
        return ExecuteIdentityStoreAction(() => InternalImportFromCsv(file),
                                          () =>
                                          {
                                              logger.LogError(4005, "Importing Users from CSV failed, bad request");
                                              audit.RecordFailure("ActionImportUsersFromCsv", AuditableResourceType.User);
                                          }
        );
    }

    /// <summary>
    /// Importing requires create rights, judged on an empty User before the file is read.
    /// </summary>
    public async Task<IActionResult> InternalImportFromCsv(IFormFile file)
    {
        IAuthorizationResult authorizationResult = await authorizationHandler.CanCreate(new User());

        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionImportUsersFromCsv", AuditableResourceType.Import, string.Empty, string.Empty);

            return Unauthorized(authorizationResult.FailureAdvice);
        }

        // An empty upload is rejected before the service sees it. file is dereferenced without a
        // null check.
        if (file.Length <= 0)
        {
            logger.LogError(4005, "File Cannot be empty");
            audit.RecordFailure("ActionImportUsersFromCsv", AuditableResourceType.Import);
            return BadRequest("File Cannot be empty");
        }

        ImportUsersFromFileResult result = await userService.ImportFromFile(file);

        // A file-level error aborts with 400. Per-row failures are reported through
        // FailedImportsFile instead.
        if (result.Error != null)
        {
            logger.LogError(4005, "failed to import users, {REASON}", result.Error);
            audit.RecordFailure("ActionImportUsersFromCsv", AuditableResourceType.Import);
            return BadRequest(result.Error);
        }

        // Success is audited only when at least one user was created. For example, 3 created users
        // give "Successfully imported 3 from CSV".
        if (result.CreatedUsers.Count > 0)
        {
            FormattedString formattedString = new("Successfully imported {0} from CSV", result.CreatedUsers.Count);
            // Only the file name part of the upload name is recorded. Any client-supplied
            // directory portion is dropped.
            audit.RecordSuccess("ActionImportUsersFromCsv", AuditableResourceType.Import, "CSV File", Path.GetFileName(file.FileName), formattedString);
        }

        // A partial import returns the failed rows as a CSV download with status 200. Users
        // created in the same run stay created.
        if (result.FailedImportsFile != null)
        {
            audit.RecordFailure("ActionImportUsersFromCsv", AuditableResourceType.Import);
            return File(result.FailedImportsFile, "text/csv");
        }
        else
        {
            return NoContent();
        }
    }

    private IActionResult CannotUpdateItemSubjectIsNull(string subject)
    {
        logger.LogError(4012, "Cannot Revoke User {ID}, Subject is null for Subject {SUBJECT}", string.Empty, subject);
        return BadRequest("Subject Cannot be null");
    }

    /// <summary>
    /// This is a shared lookup by subject. Callers catch UserNotFoundException from it to audit a
    /// missing user before rethrowing.
    /// </summary>
    private async Task<User> FindUser(string subject)
    {
        logger.LogInformation(1002, "Finding User by Subject {SUBJECT}", subject);
        return await userService.GetBySubject(subject);
    }
}
