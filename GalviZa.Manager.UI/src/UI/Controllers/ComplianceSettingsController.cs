/*
 * Reads and replaces the server-wide default rule set over HTTP. Reading needs view permission on
 * compliance data, while replacing needs update permission on compliance settings. Every change is
 * passed to the audit writer with both the previous and the new value.
 */
using GalviZa.Manager.UI.Models.Compliance;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using Microsoft.AspNetCore.Mvc;
using GalviZa.Manager.BusinessLogic.Auditing;

namespace GalviZa.Manager.UI.Controllers
{
    [Route("[controller]")]
    public class ComplianceSettingsController : ControllerBase
    {
        private readonly IComplianceServerSettingsService _serverSettingsService;
        private readonly IAuthorizationHandler _authorizationHandler;
        private readonly IComplianceRuleSetAuditWriter _auditWriter;

        public ComplianceSettingsController(
            IComplianceServerSettingsService serverSettingsService,
            IAuthorizationHandler authorizationHandler,
            IComplianceRuleSetAuditWriter auditWriter)
        {
            _serverSettingsService = serverSettingsService;
            _authorizationHandler = authorizationHandler;
            _auditWriter = auditWriter;
        }

        [HttpGet("server-default")]
        [ProducesResponseType(typeof(RuleSetRefDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        public async Task<IActionResult> GetServerDefault()
        {
            var viewDecision = await _authorizationHandler.CanView(new ComplianceViewResource());
            if (!viewDecision.IsAuthorized)
            {
                return Forbid();
            }

            var current = await _serverSettingsService.GetServerDefault();
            // When no default is configured the endpoint answers 204 with no body rather than a
            // null payload.
            if (current is null)
            {
                return NoContent();
            }

            // The returned DTO carries only id and version; no display name is resolved here.
            return Ok(new RuleSetRefDto(current.RuleSetId, current.Version));
        }

        [HttpPut("server-default")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        public async Task<IActionResult> SetServerDefault([FromBody] RuleSetRefDto? dto)
        {
            var authorizeDecision = await _authorizationHandler.CanUpdate(new ComplianceSettingsResource());
            if (!authorizeDecision.IsAuthorized)
            {
                return Forbid();
            }

            // A null body clears the server default, storing null instead of a rule set reference.
            var newValue = dto is null ? null : new RuleSetRef(dto.RuleSetId, dto.Version);
            // The old value must be read before SetServerDefault, otherwise the audit entry would
            // record the new value as the old one.
            var oldValue = await _serverSettingsService.GetServerDefault();

            await _serverSettingsService.SetServerDefault(newValue);
            // Auditing follows the write, so a failed SetServerDefault throws before anything is
            // recorded.
            _auditWriter.RecordServerDefaultChanged(oldValue, newValue);
            return NoContent();
        }

    }
}
