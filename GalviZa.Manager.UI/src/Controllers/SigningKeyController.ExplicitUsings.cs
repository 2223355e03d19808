/*
 * Serves the signing-key endpoints: listing all keys and deleting one by id. Each action asks the
 * authorization handler before acting. Every return path, whether denied, failed or successful, is
 * paired with one call to the audit service. Keys come from the serialized-key service and reach
 * callers only as DTOs.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so both
    /// actions sit under SigningKey.
    /// </summary>
    [Route("[controller]")]
    public class SigningKeyController : ControllerBase
    {
        private readonly IRecordAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly ISerializedKeyService keyService;

        /// <summary>
        /// All three dependencies are required, and a null one fails construction with
        /// ArgumentNullException rather than failing at first use.
        /// </summary>
        public SigningKeyController(ISerializedKeyService keyService, IRecordAuditEventsService audit,
            IAuthorizationHandler authorizationHandler)
        {
            this.keyService = keyService ?? throw new ArgumentNullException(nameof(keyService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        /// <summary>
        /// Lists every stored key as JSON with 200 OK, or returns 401 with the handler's advice
        /// when viewing is denied.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(List<SerializedKeyDto>), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public async Task<IActionResult> Get()
        {
            var serializedKeys = await keyService.Get();
            // Authorization is judged against one key only: the first returned, or a new empty
            // SerializedKey when the list is empty, so an empty store still goes through the
            // check.
            var canView = await authorizationHandler.CanView(serializedKeys.FirstOrDefault() ?? new SerializedKey());
            if (!canView.IsAuthorized)
            {
                // Denials here are audited under the signing-key listing action and resource type.
                audit.RecordUnauthorizedFailure("ActionGetSigningKeys",
	                AuditableResourceType.SigningKey, string.Empty, string.Empty);
                return Unauthorized(canView.FailureAdvice);
            }

            // Success is audited with the All identifier because the action covers the whole set,
            // and the message carries the acting user's display name.
            audit.RecordSuccess("ActionGetSigningKeys", AuditableResourceType.SigningKey,
                AuditResourceIdentifier.All,
                AuditResourceIdentifier.All,
                new FormattedString("SuccessGetSigningKeys", new object[] { audit.GetResourceActor().DisplayName }));

            var keyList = new List<SerializedKeyDto>();
            // Each entity is mapped through ToDto, so the response holds DTOs rather than the
            // stored key objects.
            foreach (var serializedKey in serializedKeys)
            {
                keyList.Add(serializedKey.ToDto());
            }

            return Ok(keyList.ToList());
        }

        /// <summary>
        /// Returns 204 both when the key is removed and when no key has that id, and 400 on a blank
        /// id or a failed delete.
        /// </summary>
        [HttpDelete("{id}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [Produces("application/json")]
        public async Task<IActionResult> Delete([FromRoute] string id)
        {
	        // Blank or whitespace ids are rejected before any lookup and audited with empty
	        // identifiers.
	        if (string.IsNullOrWhiteSpace(id))
	        {
		        audit.RecordFailure("ActionDeleteSigningKey",
			        AuditableResourceType.SigningKey, "", "");
		        return BadRequest("id is required.");
	        }

            var key = await keyService.GetById(id);

            // Authorization runs before the existence check, using an empty SerializedKey when the
            // id matches nothing. An unknown id therefore still needs delete rights, and a denied
            // caller gets 401 whether or not the key exists.
            var canDelete = await authorizationHandler.CanDelete(key ?? new SerializedKey());
            if (!canDelete.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionDeleteSigningKey",
                        AuditableResourceType.SigningKey, key?.Id ?? string.Empty, string.Empty);
                return Unauthorized(canDelete.FailureAdvice);
            }

            // A missing key is audited as a failure but answered with 204, so repeating a delete
            // of the same id gives the same status.
            if (key == null)
            {
                audit.RecordFailure("ActionDeleteSigningKey", AuditableResourceType.SigningKey,
                    id, "");
                return NoContent();
            }

            var result = await keyService.Delete(key);

            // Only the first error's description is sent back, and if Errors is empty the body is
            // null.
            if (!result.Succeeded)
            {
                audit.RecordFailure("ActionDeleteSigningKey", AuditableResourceType.SigningKey,
                    key.Id, key.Id);
                return BadRequest(result.Errors.FirstOrDefault()?.Description);
            }

            // The audit message names both the actor and the deleted key's id.
            audit.RecordSuccess("ActionDeleteSigningKey", AuditableResourceType.SigningKey,
                key.Id, key.Id,
                new FormattedString("SuccessDeleteSigningKey", new object[] { audit.GetResourceActor().DisplayName, key.Id }));
            return NoContent();
        }
    }
}
