/*
 * Serves signing keys over HTTP with a listing and a delete by id, each gated by the authorization
 * handler and written to the audit service. Both actions follow the same order. They fetch from
 * the key service, then ask the handler for permission using what was fetched. A refusal is
 * recorded as an unauthorized failure and ends the request. Otherwise the action runs and its
 * success or failure is recorded. The constructor throws if any of the three services is null.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.Controllers
{
    [Route("[controller]")]
    public class SigningKeyController : ControllerBase
    {
        private readonly ISerializedKeyService keyService;
        private readonly IRecordAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;

        public SigningKeyController(
            ISerializedKeyService keyService,
            IRecordAuditEventsService audit,
            IAuthorizationHandler authorizationHandler)
        {
            this.keyService = keyService ?? throw new ArgumentNullException(nameof(keyService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        [HttpGet]
        [ProducesResponseType(typeof(List<SerializedKeyDto>), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public async Task<IActionResult> Get()
        {
            var result = await keyService.Get();

            // Permission for the whole list is judged on the first key only; when the service
            // returns no keys, a newly constructed empty object is checked instead, so the handler
            // still decides.
            var authResult = await authorizationHandler.CanView(result.FirstOrDefault() ?? new());
            if (!authResult.IsAuthorized)
            {
                // A refused listing is recorded under the signing-key listing action and resource type,
                // with empty identifiers.
                audit.RecordUnauthorizedFailure(
                    "ActionGetSigningKeys",
                    AuditableResourceType.SigningKey,
                    string.Empty,
                    string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            // Success is recorded before the keys are converted, with All as both identifiers and
            // the caller's display name taken from the audit service.
            audit.RecordSuccess(
                "ActionGetSigningKeys",
                AuditableResourceType.SigningKey,
                AuditResourceIdentifier.All,
                AuditResourceIdentifier.All,
                new FormattedString("SuccessGetSigningKeys", audit.GetResourceActor().DisplayName));
            var results = new List<SerializedKeyDto>();

            // Each key is converted with ToDto in the order the service returned them.
            foreach (var serializedKey in result)
            {
                results.Add(serializedKey.ToDto());
            }

            return Ok(results.ToList());
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [Produces("application/json")]
        public async Task<IActionResult> Delete([FromRoute] string id)
        {
            // A null, empty or whitespace id is rejected with 400 before any lookup, and the
            // failure is recorded with empty identifiers.
            if (string.IsNullOrWhiteSpace(id))
            {
                audit.RecordFailure(
                    "ActionDeleteSigningKey",
                    AuditableResourceType.SigningKey,
                    string.Empty,
                    string.Empty);
                return BadRequest("id is required.");
            }

            var key = await keyService.GetById(id);
            // Authorization runs before the existence check, so a missing key is judged as an
            // empty object. A refused caller gets 401 whether or not the key exists, and the audit
            // entry then carries an empty id.
            var authResult = await authorizationHandler.CanDelete(key ?? new());
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(
                    "ActionDeleteSigningKey",
                    AuditableResourceType.SigningKey,
                    key?.Id ?? string.Empty,
                    string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            // An authorized request for a key that is not found still returns 204, the same as a
            // real delete; only the audit failure entry, which keeps the requested id, tells them
            // apart.
            if (key is null)
            {
                audit.RecordFailure(
                    "ActionDeleteSigningKey",
                    AuditableResourceType.SigningKey,
                    id,
                    string.Empty);
                return NoContent();
            }

            var result = await keyService.Delete(key);
            // On failure only the first error's description is returned; if the error list is
            // empty the 400 body is null.
            if (!result.Succeeded)
            {
                audit.RecordFailure(
                    "ActionDeleteSigningKey",
                    AuditableResourceType.SigningKey,
                    key.Id,
                    key.Id);
                return BadRequest(result.Errors.FirstOrDefault()?.Description);
            }

            audit.RecordSuccess(
                "ActionDeleteSigningKey",
                AuditableResourceType.SigningKey,
                key.Id,
                key.Id,
                new FormattedString("SuccessDeleteSigningKey", audit.GetResourceActor().DisplayName, key.Id));

            return NoContent();
        }
    }
}
