/*
 * Exposes a POST endpoint that, for a caller allowed to view clients, asks the validation service
 * to validate all clients and returns the report grouped by compliance outcome. Rule-set display
 * names are loaded from the summary service and handed to the DTO mapper as a resolver, so each
 * result can name its effective rule set.
 */
using GalviZa.Manager.UI.Models.Compliance;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// API controller for validating all registered clients against compliance rules.
    /// </summary>
    [Route("[controller]")]
    public class ClientComplianceValidationController : ControllerBase
    {
        private readonly IClientComplianceValidationService _clientValidationService;
        private readonly IAuthorizationHandler _authorizationHandler;
        private readonly IComplianceRuleSetSummaryService _summaryService;

        public ClientComplianceValidationController(
            IClientComplianceValidationService clientValidationService,
            IAuthorizationHandler authorizationHandler,
            IComplianceRuleSetSummaryService summaryService)
        {
            _clientValidationService = clientValidationService;
            _authorizationHandler = authorizationHandler;
            _summaryService = summaryService;
        }

        /// <summary>
        /// Validates all registered clients against compliance rules.
        /// </summary>
        /// <returns>Client compliance report grouped by non-compliant, recommendation, compliant, and not evaluated.</returns>
        [HttpPost("validate-all")]
        [ProducesResponseType(typeof(ClientComplianceReportDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        public async Task<IActionResult> ValidateAll()
        {
            // The view check is made against a new, empty BaseClient rather than any stored
            // client.
            var viewDecision = await _authorizationHandler.CanView(new BaseClient());
            if (!viewDecision.IsAuthorized)
            {
                return Forbid();
            }

            var report = await _clientValidationService.ValidateAllAsync();

            var summaries = await _summaryService.GetAllSummariesAsync();
            // Keys are (RuleSetId, Version) pairs; a duplicate pair would make ToDictionary throw,
            // and a pair missing from the summaries resolves to a null display name.
            var summaryLookup = summaries.ToDictionary(
                s => (s.RuleSetId, s.Version),
                s => s.DisplayName);

            var dto = Compliance.ClientComplianceResultDtoMapper.MapToDto(
                report,
                (id, v) => summaryLookup.GetValueOrDefault((id, v)));
            return Ok(dto);
        }
    }
}
