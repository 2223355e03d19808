/*
 * Wraps an identity store call so that its known failure exceptions become HTTP replies instead of
 * propagating. A derived controller passes the work as a delegate plus an onFailure callback. On
 * success the delegate's result is returned untouched and the callback is never run. On each
 * caught exception the callback runs first, and then a reply carrying the exception's message is
 * built. Most caught types share one helper that yields 400, while two types get their own status
 * codes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.Controllers
{
	/// <summary>
	/// Base controller that runs an identity store operation and maps the known store exceptions to
	/// HTTP error replies; any exception type not caught here escapes to the caller.
	/// </summary>
	// A base class of internal controllers and MCP tools, not routed; [NonController] is inherited by them.
	[NonController]
	public class IdentityStoreController : ControllerBase
	{
		/// <summary>
		/// Kept out of the API description, so tools that read ApiExplorer, such as Swagger
		/// generators, do not list this public helper as an endpoint.
		/// </summary>
		[ApiExplorerSettings(IgnoreApi = true)]
		public async Task<IActionResult> ExecuteIdentityStoreAction(Func<Task<IActionResult>> actionToProcess, Action onFailure)
		{
			// The delegate is invoked inside the try, so exceptions raised synchronously before it
			// returns its task are caught the same way as those raised while the task is awaited.
			try
			{
				var actionResult = await actionToProcess();

				// A result the delegate returns, including an error result it built itself, passes
				// through without onFailure being called.
				return actionResult;
			}
			catch (Cydetra.CustomIdentity.Exceptions.UserQuotaReachedException exception)
			{
				// onFailure runs before the reply is built; if it throws, that exception leaves
				// this method and no reply is sent. The status 420 is not a StatusCodes constant
				// and is set as the bare number.
				onFailure();

				return new ObjectResult(exception.Message)
				{
					StatusCode = 420
				};
			}
			catch (Cydetra.CustomIdentity.Exceptions.UserUpdateFailureException exception)
			{
				// The catch clauses from here on differ only in the exception type they name, and
				// each hands off to the shared helper, so the reply is 400 with the exception's
				// Message as the body. A store exception with no matching clause escapes
				// unhandled, so a new exception type needs its own clause to get this reply.
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UserHardDeletionFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UserDeletionFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (global::NonEditableUserClaimException exception)
			{
				// global:: names a type declared outside any namespace, so a same-named type in
				// GalviZa.Manager or its child namespaces cannot be bound here instead.
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.MissingRequiredClaimTypeException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (global::UserClaimsNullException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UserCreationFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RemoveUserLoginFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.AddClaimToUserFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.AddClaimsToUserFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ReplaceUserClaimFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RemoveUserClaimFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RemoveUserClaimsFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.AddUserToRolesFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RemoveUserFromRolesFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UsernameValidationException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UserAlreadyExistsException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ResetUserPasswordFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ResetUserMfaFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.GetUserEditableClaimTypesException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.GetRequiredClaimTypesException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.GetClaimTypesThatContainNameException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ClaimTypeWrongTypeException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.EmptyClaimNameException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ClaimTypeAlreadyExistsException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ClaimTypeCreateException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ClaimTypeDeleteException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UpdatingReservedClaimTypeException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.GetAllClaimTypesException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.CannotUpdateClaimTypeNameException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.UpdateClaimTypeException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.BulkUpdateClaimTypeException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.BulkAddClaimTypeException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.InvalidRoleNameException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.DuplicateRoleNameException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RoleCreateFailedException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.ReservedRoleException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RoleDeleteFailedException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.RoleUpdateFailedException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.SSOStoreResourceNotFoundException exception)
			{
				// A missing resource is the one case mapped to 404, with onFailure again called
				// before the reply is built.
				onFailure();

				return new ObjectResult(exception.Message)
				{
					StatusCode = StatusCodes.Status404NotFound
				};
			}
			catch (Cydetra.CustomIdentity.Exceptions.DatabaseSaveChangesFailureException exception)
			{
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
			catch (Cydetra.CustomIdentity.Exceptions.SSOStoreException exception)
			{
				// This clause is last because C# rejects a catch placed after a catch of its base
				// type. Any exception deriving from SSOStoreException that has no clause of its
				// own above lands here as 400.
				return CallFailureMethodAndReturnBadRequest(exception, onFailure);
			}
		}

		/// <summary>
		/// Runs the caller's callback and turns the exception into a 400 reply. A null onFailure
		/// throws NullReferenceException here, and that exception then escapes in place of the
		/// store exception being handled.
		/// </summary>
		private ObjectResult CallFailureMethodAndReturnBadRequest(Exception e, Action onFailure)
		{
			onFailure();

			// BadRequest wraps the message string in a BadRequestObjectResult with status 400.
			return BadRequest(e.Message);
		}
	}
}
