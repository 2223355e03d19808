/*
 * Serves a GET endpoint that lists every rule-set summary from the summary service as DTOs, after
 * checking that the caller may view compliance data; callers without that permission receive 403.
 */
using GalviZa.Manager.UI.Models.Compliance;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers
{
    [Route("[controller]")]
    public class ComplianceRuleSetDocumentationController : ControllerBase
    {
        private readonly IComplianceRuleSetSummaryService _summaryService;
        private readonly IAuthorizationHandler _authorizationHandler;

        public ComplianceRuleSetDocumentationController(
            IComplianceRuleSetSummaryService summaryService,
            IAuthorizationHandler authorizationHandler)
        {
            _summaryService = summaryService;
            _authorizationHandler = authorizationHandler;
        }

        [HttpGet("summary")]
        [ProducesResponseType(typeof(IReadOnlyList<RuleSetSummaryDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        public async Task<IActionResult> GetSummaries()
        {
            // View permission is checked against a ComplianceViewResource, the same resource the
            // server-default read endpoint uses.
            var viewDecision = await _authorizationHandler.CanView(new ComplianceViewResource());
            if (!viewDecision.IsAuthorized)
            {
                return Forbid();
            }

            var summaries = await _summaryService.GetAllSummariesAsync();
            // Each summary maps field for field, including its optional specification link, and
            // the list is materialized before it is returned.
            var dtos = summaries.Select(summary => new RuleSetSummaryDto(
                summary.RuleSetId,
                summary.Version,
                summary.DisplayName,
                summary.Summary,
                summary.LastUpdatedUtc,
                summary.SpecificationLink)).ToList();
            return Ok(dtos);
        }
    }
}
