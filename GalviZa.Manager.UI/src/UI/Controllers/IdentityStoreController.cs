/*
 * Base for controllers that run identity-store operations and need uniform error responses.
 * ExecuteIdentityStoreAction awaits the supplied action. For each exception type it recognises, it
 * first calls the caller's onFailure callback and then maps the exception to a result: quota
 * exhaustion to status 420, resource-not-found to 404, SQL Server and PostgreSQL errors to a 400
 * naming a missing table, and the listed user, claim-type, role and store failures to a 400
 * carrying the exception message. Exceptions outside these clauses propagate without onFailure
 * being called.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Exceptions;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Npgsql;
using Cydetra.CustomIdentity.Exceptions;
using System;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// Identity store controller.
    /// </summary>
    // A base class of internal controllers and MCP tools, not routed; [NonController] is inherited by them.
    [NonController]
    public class IdentityStoreController : ControllerBase
    {
        /// <summary>
        /// Protected so subclasses share the configuration and logger. The configuration's identity
        /// platform selects the wording of the missing-table log message.
        /// </summary>
        protected readonly IAdminUIConfiguration adminUiConfiguration;
        protected readonly ILogger<IdentityStoreController> logger;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IdentityStoreController(IAdminUIConfiguration adminUiConfiguration, ILogger<IdentityStoreController> logger)
        {
            this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// IgnoreApi keeps this public helper out of API description output, such as generated
        /// OpenAPI documents.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> ExecuteIdentityStoreAction(Func<Task<IActionResult>> actionToProcess, Action onFailure)
        {
            try
            {
                // Awaiting inside the try is what lets exceptions thrown asynchronously by the
                // action reach the catch clauses below.
                return await actionToProcess();
            }
            catch (UserQuotaReachedException e)
            {
                // Every handled branch calls onFailure before building its result, so the callback
                // runs once per handled failure and before the response exists.
                onFailure();
                // Status 420 is returned with the exception message as the body.
                return new ObjectResult(e.Message) {StatusCode = 420};
            }
            catch (Exception e) when (e is UserUpdateFailureException ||
                                      e is UserHardDeletionFailureException ||
                                      e is UserDeletionFailureException ||
                                      e is NonEditableUserClaimException ||
                                      e is MissingRequiredClaimTypeException ||
                                      e is UserClaimsNullException ||
                                      e is UserCreationFailureException ||
                                      e is RemoveUserLoginFailureException ||
                                      e is AddClaimToUserFailureException ||
                                      e is AddClaimsToUserFailureException ||
                                      e is ReplaceUserClaimFailureException ||
                                      e is RemoveUserClaimFailureException ||
                                      e is RemoveUserClaimsFailureException ||
                                      e is AddUserToRolesFailureException ||
                                      e is RemoveUserFromRolesFailureException ||
                                      e is UsernameValidationException ||
                                      e is UserAlreadyExistsException ||
                                      e is ResetUserPasswordFailureException ||
                                      e is ResetUserMfaFailureException ||
                                      e is DuplicateClaimOnUserException)
            {
                // The three filtered clauses share this 400 path and differ only by exception
                // family: user, claim type, or role.
                return CallFailureMethodAndReturnBadRequest(e, onFailure);
            }
            catch (Exception e) when (e is GetUserEditableClaimTypesException ||
                                      e is GetRequiredClaimTypesException ||
                                      e is GetClaimTypesThatContainNameException ||
                                      e is ClaimTypeWrongTypeException ||
                                      e is EmptyClaimNameException ||
                                      e is ClaimTypeAlreadyExistsException ||
                                      e is ClaimTypeCreateException ||
                                      e is ClaimTypeDeleteException ||
                                      e is UpdatingReservedClaimTypeException ||
                                      e is GetAllClaimTypesException ||
                                      e is CannotUpdateClaimTypeNameException ||
                                      e is UpdateClaimTypeException ||
                                      e is BulkUpdateClaimTypeException ||
                                      e is BulkAddClaimTypeException)
            {
                return CallFailureMethodAndReturnBadRequest(e, onFailure);
            }
            catch (Exception e) when (e is InvalidRoleNameException ||
                                      e is DuplicateRoleNameException ||
                                      e is RoleCreateFailedException ||
                                      e is ReservedRoleException ||
                                      e is RoleDeleteFailedException ||
                                      e is RoleUpdateFailedException)
            {
                return CallFailureMethodAndReturnBadRequest(e, onFailure);
            }
            catch (SSOStoreResourceNotFoundException e)
            {
                // C# takes the first matching catch, and this clause precedes the
                // SSOStoreException one. A not-found therefore gets 404 even if its type derives
                // from SSOStoreException.
                onFailure();
                return new ObjectResult(e.Message) {StatusCode = 404};
            }
            catch (DatabaseSaveChangesFailureException e)
            {
                return CallFailureMethodAndReturnBadRequest(e, onFailure);
            }
            catch (SSOStoreException e)
            {
                return CallFailureMethodAndReturnBadRequest(e, onFailure);
            }
            catch (Exception e) when (e is SqlException)
            {
                // Every SqlException lands here, not only missing-table errors; the SQL Server
                // regex pulls the table name out of the message.
                return MissingTableResult(MissingTableErrors.SqlServerInvalidObjectMessageRegex().Match(e.Message), onFailure);
            }
            catch (Exception e) when (e is PostgresException)
            {
                // Same path for PostgreSQL, using its own message pattern.
                return MissingTableResult(MissingTableErrors.PostgrSqlInvalidObjectMessageRegex().Match(e.Message), onFailure);
            }
        }

        /// <summary>
        /// Shared 400 path: runs onFailure, then returns the exception message as the body.
        /// </summary>
        private ObjectResult CallFailureMethodAndReturnBadRequest(Exception e, Action onFailure)
        {
            onFailure();
            return BadRequest(e.Message);
        }

        private ObjectResult MissingTableResult(System.Text.RegularExpressions.Match match, Action onFailure)
        {
            onFailure();
            // Full detail goes only to the log through a structured "{Msg}" template; the response
            // names just the table and points to the logs.
            logger.LogError("{Msg}", MissingTableErrors.MissingTableMessage(adminUiConfiguration.IdentityPlatform, match));
            return BadRequest("Missing Table '" + match.Groups["tableName"].Value + "'. Check logs for more detail.");
        }
    }
}
