/*
 * Reads and updates the WS-Federation relying party attached to a client record. Both actions
 * check permission against a new, empty DuendeClient before touching any data, so access depends
 * on the kind of resource rather than on the particular client. The mapper converts between the
 * stored relying party and WsFedRelyingPartyDto in each direction. The relying-party audit service
 * records each denial, failure and success.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.UI.Services.Auditing;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal
{
    /// <summary>
    /// Admin handlers that read and update the WS-Federation relying party attached to a client.
    /// </summary>
    // Reached through its interface only, not routed (GalviZa.Manager.Controllers.WsFedRelyingPartyController serves the routes).
    [NonController]
    public class WsFedRelyingPartyInternalController : ControllerBase, IWsFedRelyingPartyInternalController
    {
        private readonly IRelyingPartyService relyingPartyService;
        private readonly IAuditWsFedRelyingParty audit;
        private readonly IWsFedRelyingPartyMapper mapper;
        private readonly IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// The public constructor always creates a new WsFedRelyingPartyMapper. The internal one
        /// accepts any mapper and applies the same null checks.
        /// </summary>
        public WsFedRelyingPartyInternalController(IRelyingPartyService relyingPartyService, IAuditWsFedRelyingParty audit, IAuthorizationHandler authorizationHandler) : this(relyingPartyService, audit, new WsFedRelyingPartyMapper(), authorizationHandler)
        {
        }

        internal WsFedRelyingPartyInternalController(IRelyingPartyService relyingPartyService, IAuditWsFedRelyingParty audit, IWsFedRelyingPartyMapper mapper, IAuthorizationHandler authorizationHandler)
        {
            this.relyingPartyService = relyingPartyService ?? throw new ArgumentNullException(nameof(relyingPartyService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        public async Task<IActionResult> GetRelyingParty(string id)
        {
            // View permission on DuendeClient is required before the lookup.
            var canCreate = await authorizationHandler.CanView(new DuendeClient());
            if (!canCreate.IsAuthorized)
            {
                audit.RecordUnauthorisedFailure(id, "FailureUnauthorized");
                return Unauthorized(canCreate.FailureAdvice);
            }

            // The id is matched against the client's database id, not against the relying party's
            // own identifier.
            var result = await relyingPartyService.FindByClientDbId(id);

            if (result == null)
            {
                audit.RecordFailure(id, GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionGetWsFedRelyingParty);
                return NotFound($"No relying party found for client with Id {id}");
            }

            // Only the RelyingParty part of the result is mapped for the response, while the audit
            // record receives the whole result.
            var resultDto = mapper.Map(result.RelyingParty);
            audit.RecordGetRelyingPartySuccess(result);

            return Ok(resultDto);
        }

        public async Task<IActionResult> UpdateRelyingParty(string id, object relyingPartyDto)
        {
            // The direct cast throws InvalidCastException for any other argument type, and it does
            // so before authorization or auditing. A null argument passes the cast unchanged.
            var relyingPartyDtoTyped = (GalviZa.Manager.Models.WsFedRelyingPartyDto) relyingPartyDto;
            
            // Updating requires update permission on DuendeClient.
            var canCreate = await authorizationHandler.CanUpdate(new DuendeClient());
            if (!canCreate.IsAuthorized)
            {
                audit.RecordUnauthorisedFailure(id, "FailureUnauthorized");
                return Unauthorized(canCreate.FailureAdvice);
            }

            try
            {
                var relyingParty = mapper.Map(relyingPartyDtoTyped);
                var relyingPartyUpdated = await relyingPartyService.UpdateRelyingParty(id, relyingParty);
                audit.RecordUpdateRelyingPartySuccess(relyingPartyUpdated);
                return NoContent();
            }
            catch (WsFedRelyingPartyNotFoundException)
            {
                audit.RecordFailure(id, GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionUpdateRelyingParty);
                return NotFound($"No relying party found for client with Id {id}");
            }
            catch (Exception)
            {
                audit.RecordFailure(id, GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionUpdateRelyingParty);
                throw;
            }
        }
    }
}
