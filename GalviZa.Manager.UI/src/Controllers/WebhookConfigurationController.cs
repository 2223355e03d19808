/*
 * Serves the webhook configuration over HTTP, using a route taken from the controller name, with a
 * GET that returns it and a PUT that replaces it. Both actions consult the authorization handler
 * before returning or changing anything, and each outcome is written to the audit service. The
 * webhook service does the loading and saving. This controller maps between the DTO and the
 * service entity with the ToDto and ToService extensions and turns results into HTTP responses.
 */
using System;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Mappers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CYDETRA.Audit;

namespace GalviZa.Manager.Controllers;

[Route("[controller]")]
public class WebhookConfigurationController : Controller
{
    private readonly IWebhookConfigurationService _webhookConfigurationService;
    private readonly IRecordAuditEventsService _audit;
    private readonly ILogger<WebhookConfigurationController> _logger;
    private readonly IAuthorizationHandler _authorizationHandler;

    /// <summary>
    /// All four dependencies are required, so a null argument throws ArgumentNullException at
    /// construction rather than failing later inside an action.
    /// </summary>
    public WebhookConfigurationController(
        IWebhookConfigurationService webhookConfigurationService,
        IRecordAuditEventsService audit,
        ILogger<WebhookConfigurationController> logger,
        IAuthorizationHandler authorizationHandler)
    {
        _webhookConfigurationService = webhookConfigurationService ?? throw new ArgumentNullException(nameof(webhookConfigurationService));
        _audit = audit ?? throw new ArgumentNullException(nameof(audit));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }

    [HttpGet]
    [ProducesResponseType(typeof(WebhookConfigurationDto), 200)]
    [Produces("application/json")]
    public async Task<IActionResult> GetWebhookConfiguration()
    {
        // The configuration is loaded before the authorization check because CanView is evaluated
        // against the loaded object itself, so the service is queried even for callers who are
        // then refused.
        var webhookConfiguration = await _webhookConfigurationService.GetWebhookConfiguration();

        var authResult = await _authorizationHandler.CanView(webhookConfiguration);
        if (!authResult.IsAuthorized)
        {
            _audit.RecordUnauthorizedFailure("ActionGetWebhookConfiguration", BusinessLogic.Constants.AuditableResourceType.WebhookConfiguration,
                BusinessLogic.Constants.AuditResourceIdentifier.All, BusinessLogic.Constants.AuditResourceIdentifier.All);
            // The handler's FailureAdvice becomes the body of the 401 response.
            return Unauthorized(authResult.FailureAdvice);
        }

        // The success entry carries a formatted message built from the display name of the actor
        // returned by the audit service.
        _audit.RecordSuccess("ActionGetWebhookConfiguration", BusinessLogic.Constants.AuditableResourceType.WebhookConfiguration,
            BusinessLogic.Constants.AuditResourceIdentifier.All, BusinessLogic.Constants.AuditResourceIdentifier.All, new FormattedString("SuccessGetWebhookConfiguration", _audit.GetResourceActor().DisplayName));
        return Ok(webhookConfiguration.ToDto());
    }

    [HttpPut]
    [ProducesResponseType(typeof(WebhookConfigurationDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [Produces("application/json")]
    public async Task<IActionResult> UpdateWebhookConfiguration([FromBody] WebhookConfigurationDto updatedWebhookConfiguration)
    {
        // A request without a body leaves the argument null. That case is audited as a plain
        // failure with empty identifiers and answered with 400 before any authorization or service
        // call.
        if (updatedWebhookConfiguration == null)
        {
            _audit.RecordFailure("ActionUpdateWebhookConfiguration", BusinessLogic.Constants.AuditableResourceType.WebhookConfiguration, string.Empty, string.Empty);
            return BadRequest("Missing Webhook Configuration");
        }

        var updatedConfiguration = updatedWebhookConfiguration.ToService();
        // Authorization is checked against the mapped entity, which is the configuration as it
        // would be after the change, not the stored one.
        var authResult = await _authorizationHandler.CanUpdate(updatedConfiguration);
        if (!authResult.IsAuthorized)
        {
            _audit.RecordUnauthorizedFailure("ActionUpdateWebhookConfiguration", BusinessLogic.Constants.AuditableResourceType.WebhookConfiguration, string.Empty, BusinessLogic.Constants.AuditResourceIdentifier.All);
            return Unauthorized(authResult.FailureAdvice);
        }

        var result = await _webhookConfigurationService.UpdateWebhookConfiguration(updatedConfiguration);
        // On success the response is an empty 200, and the updated configuration is not sent back.
        if (result.Succeeded)
        {
            _audit.RecordSuccess("ActionUpdateWebhookConfiguration", BusinessLogic.Constants.AuditableResourceType.WebhookConfiguration, String.Empty, BusinessLogic.Constants.AuditResourceIdentifier.All, new FormattedString("SuccessUpdateWebhookConfiguration", _audit.GetResourceActor().DisplayName));
            return Ok();
        }

        // On failure, event id 4013 is logged, the failure is audited, and only the first error's
        // description is returned, so an empty error list gives a 400 with a null body.
        _logger.LogError(4013, "Cannot Update Webhook Configuration", string.Empty);
        _audit.RecordFailure("ActionUpdateWebhookConfiguration", BusinessLogic.Constants.AuditableResourceType.WebhookConfiguration, String.Empty, string.Empty);
        return BadRequest(result.Errors.FirstOrDefault()?.Description);
    }
}
