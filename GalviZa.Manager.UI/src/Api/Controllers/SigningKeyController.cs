/*
 * Lists and deletes signing keys over HTTP by calling the key service, checking the result with
 * the authorization handler, and recording an audit event before every return. Both actions load
 * data first and authorize second, so the handler always judges a concrete key object. Results are
 * mapped to DTOs for listing. A deletion goes through the key service only after the id, the
 * permission and the key's existence have all been checked.
 */
using System;
using GalviZa.Manager.Models;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Authorization;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Api.Extensions;
using GalviZa.Manager.Api.Models;
using GalviZa.Manager.BusinessLogic.Constants;

using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.Api.Controllers
{
    [Route("[controller]")]
    // Another generation: its routes are served by GalviZa.Manager.Controllers.SigningKeyController.
    [NonController]
    public class SigningKeyController : ControllerBase
    {
        private readonly IRecordAuditEventsService audit;
        private readonly ISerializedKeyService keyService;
        private readonly IAuthorizationHandler authorizationHandler;

        public SigningKeyController(ISerializedKeyService keyService, IRecordAuditEventsService audit, IAuthorizationHandler authorizationHandler)
        {
            // Each dependency is checked for null here with ArgumentNullException, so the actions
            // can call them without null checks.
            this.keyService = keyService ?? throw new ArgumentNullException(nameof(keyService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        /// <summary>
        /// List signing keys
        /// </summary>
        /// <response code="200">Returns the list of signing keys</response>
        [HttpGet]
        [ProducesResponseType(typeof(List<SerializedKeyDto>), 200)]
        [Produces(MediaTypeNames.Application.Json)]
        public async Task<IActionResult> Get()
        {
            var serializedKeys = await this.keyService.Get();
            // Permission for the whole list is judged on one key: the first in the list, or a
            // newly constructed empty key when the list is empty, so CanView never receives null.
            var canView = await this.authorizationHandler.CanView(serializedKeys.FirstOrDefault() ?? new());
            if (!canView.IsAuthorized)
            {
                // Empty identifiers are recorded because no single key is targeted by a listing.
                this.audit.RecordUnauthorizedFailure(AuditActions.ActionGetSigningKeys, AuditableResourceType.SigningKey, string.Empty, string.Empty);
                return this.Unauthorized(canView.FailureAdvice);
            }

            // Success is audited before mapping, with the All identifier and the acting user's
            // display name in the description.
            this.audit.RecordSuccess(AuditActions.ActionGetSigningKeys, AuditableResourceType.SigningKey, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString(AuditDescriptions.SuccessGetSigningKeys, this.audit.GetResourceActor().DisplayName));
            var result = new List<SerializedKeyDto>();
            // Each key is mapped through ToDto in the order the service returned them.
            foreach (var key in serializedKeys)
            {
                result.Add(key.ToDto());
            }

            return this.Ok(result.ToList());
        }

        /// <summary>
        /// Deletes the signing key provided
        /// </summary>
        /// <response code="204">Success</response>
        /// <response code="400">Validation error occurred.</response>
        [HttpDelete("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [Produces(MediaTypeNames.Application.Json)]
        public async Task<IActionResult> Delete([FromRoute]string id)
        {
            // Null, empty or whitespace-only ids are rejected with 400 before any lookup.
            if (string.IsNullOrWhiteSpace(id))
            {
                this.audit.RecordFailure(AuditActions.ActionDeleteSigningKey, AuditableResourceType.SigningKey, string.Empty, string.Empty);
                return this.BadRequest("id is required.");
            }

            var key = await this.keyService.GetById(id);
            // When GetById finds nothing, an empty key is authorized instead, so an unknown id
            // still goes through CanDelete and can yield 401.
            var canDelete = await this.authorizationHandler.CanDelete(key ?? new());
            if (!canDelete.IsAuthorized)
            {
                this.audit.RecordUnauthorizedFailure(AuditActions.ActionDeleteSigningKey, AuditableResourceType.SigningKey, key?.Id ?? string.Empty, string.Empty);
                return this.Unauthorized(canDelete.FailureAdvice);
            }

            // A key that does not exist is audited as a failure but still answered with 204, the
            // same status as a successful delete.
            if (key is null)
            {
                this.audit.RecordFailure(AuditActions.ActionDeleteSigningKey, AuditableResourceType.SigningKey, id, string.Empty);
                return this.NoContent();
            }

            var result = await this.keyService.Delete(key);
            if (!result.Succeeded)
            {
                this.audit.RecordFailure(AuditActions.ActionDeleteSigningKey, AuditableResourceType.SigningKey, key.Id, key.Id);
                // Only the first error's description is returned; if Errors is empty, the body is
                // null.
                return this.BadRequest(result.Errors.FirstOrDefault()?.Description);
            }

            // The success description carries both the actor's display name and the deleted key's
            // id.
            this.audit.RecordSuccess(AuditActions.ActionDeleteSigningKey, AuditableResourceType.SigningKey, key.Id, key.Id, new FormattedString(AuditDescriptions.SuccessDeleteSigningKey, this.audit.GetResourceActor().DisplayName, key.Id));
            return this.NoContent();
        }
    }
}
