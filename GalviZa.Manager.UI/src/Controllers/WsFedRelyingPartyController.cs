/*
 * Reads and replaces the WS-Federation relying party attached to a client, addressed as
 * clients/{id}/wsfed. Each action first asks the authorization handler for permission. It then
 * works through the relying party service and converts between DTO and entity with the mapper.
 * Every outcome is reported to a WS-Fed specific audit service. A missing relying party becomes a
 * 404 in both actions: a read detects it as a null result, and an update detects it as a dedicated
 * exception.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.UI.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Mappers;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Auditing;

namespace GalviZa.Manager.Controllers
{
    public class WsFedRelyingPartyController : Controller
    {
        private readonly IRelyingPartyService _relyingPartyService;
        private readonly IAuditWsFedRelyingParty _audit;
        private readonly IWsFedRelyingPartyMapper _mapper;
        private readonly IAuthorizationHandler _authorizationHandler;

        /// <summary>
        /// The public constructor always supplies a new WsFedRelyingPartyMapper. The internal
        /// overload accepts any IWsFedRelyingPartyMapper and applies the same null checks to every
        /// dependency.
        /// </summary>
        public WsFedRelyingPartyController(
            IRelyingPartyService relyingPartyService,
            IAuditWsFedRelyingParty audit,
            IAuthorizationHandler authorizationHandler) : this(relyingPartyService, audit, new WsFedRelyingPartyMapper(), authorizationHandler)
        {
        }

        internal WsFedRelyingPartyController(
            IRelyingPartyService relyingPartyService,
            IAuditWsFedRelyingParty audit,
            IWsFedRelyingPartyMapper mapper,
            IAuthorizationHandler authorizationHandler)
        {
            _relyingPartyService = relyingPartyService ?? throw new ArgumentNullException(nameof(relyingPartyService));
            _audit = audit ?? throw new ArgumentNullException(nameof(audit));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        /// <summary>
        /// Get the relying party associated with the client.
        /// </summary>
        /// <param name="id">The client ID.</param>
        /// <returns>A <see cref="WsFedRelyingPartyDto"/> containing the WS-Federation relying party configuration, if available, otherwise a not found response.</returns>
        [HttpGet]
        [Route("clients/{id}/wsfed")]
        [ProducesResponseType(typeof(WsFedRelyingPartyDto), 200)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public async Task<IActionResult> GetRelyingParty(string id)
        {
            // Permission is evaluated against a freshly constructed, empty DuendeClient rather
            // than the client named by id, so the decision does not depend on which client is
            // requested. It also runs before the lookup, so refused callers never reach the
            // service.
            var authResult = await _authorizationHandler.CanView(new DuendeClient());
            if (!authResult.IsAuthorized)
            {
                _audit.RecordUnauthorisedFailure(id, "FailureUnauthorized");
                return Unauthorized(authResult.FailureAdvice);
            }

            // The route id is passed as the client's database id, and a null result is treated as
            // not found.
            var result = await _relyingPartyService.FindByClientDbId(id);
            if (result == null)
            {
                _audit.RecordFailure(id, "ActionGetWsFedRelyingParty");
                return NotFound($"No relying party found for client with Id {id}");
            }

            // Only the RelyingParty part of the result is mapped into the response, while the
            // audit entry below receives the whole result.
            var model = _mapper.Map(result.RelyingParty);

            _audit.RecordGetRelyingPartySuccess(result);

            return Ok(model);
        }

        /// <summary>
        /// Update the relying party associated with the client.
        /// </summary>
        /// <param name="id">The client ID</param>
        /// <param name="relyingPartyDto">The relying party DTO</param>
        /// <returns>No content on success, otherwise a not found response.</returns>
        [HttpPut]
        [Route("clients/{id}/wsfed")]
        [ProducesResponseType(typeof(WsFedRelyingPartyDto), 204)]
        [ProducesResponseType(404)]
        [Consumes("application/vnd.adminui.wsfed-relying-party-v1+json")]
        [Produces("application/json")]
        public async Task<IActionResult> UpdateRelyingParty(string id, [FromBody] WsFedRelyingPartyDto relyingPartyDto)
        {
            // As in GetRelyingParty, update permission is checked against an empty DuendeClient,
            // independent of the id being changed.
            var authResult = await _authorizationHandler.CanUpdate(new DuendeClient());
            if (!authResult.IsAuthorized)
            {
                _audit.RecordUnauthorisedFailure(id, "FailureUnauthorized");
                return Unauthorized(authResult.FailureAdvice);
            }

            try
            {
                // Mapping runs inside the try, so an exception thrown by the mapper is also
                // audited as a failure.
                var relyingParty = _mapper.Map(relyingPartyDto);

                var modifiedRelyingParty = await _relyingPartyService.UpdateRelyingParty(id, relyingParty);

                // The audit records the entity returned by the service, not the one built from the
                // request.
                _audit.RecordUpdateRelyingPartySuccess(modifiedRelyingParty);

                // Success returns 204 with no body.
                return NoContent();
            }
            catch (WsFedRelyingPartyNotFoundException)
            {
                // A WsFedRelyingPartyNotFoundException from the mapping or the update is audited
                // and becomes a 404. This clause must stay ahead of the general catch, which would
                // otherwise take it.
                _audit.RecordFailure(id, "ActionUpdateRelyingParty");
                return NotFound($"No relying party found for client with Id {id}");
            }
            catch (Exception)
            {
                // Any other exception is audited under the same action name and rethrown with a
                // bare throw, which keeps the original stack trace, so the caller gets the
                // framework's error handling rather than a 404.
                _audit.RecordFailure(id, "ActionUpdateRelyingParty");
                throw;
            }
        }
    }
}
