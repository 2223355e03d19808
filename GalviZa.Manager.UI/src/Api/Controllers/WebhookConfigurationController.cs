/*
 * Serves reading and updating of the single webhook configuration over HTTP, checking access
 * through the injected authorization handler and recording an audit event for every outcome. The
 * read loads the configuration from the service first and then asks the handler whether it may be
 * viewed. The update maps the request body to the service model, checks it with the handler, and
 * only then hands it to the service. Failures are answered with 400 or 401, and a failed update is
 * also logged.
 */
using System;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Authorization;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.Controllers
{
    [Route("[controller]")]
    // Another generation: its routes are served by GalviZa.Manager.Controllers.WebhookConfigurationController.
    [NonController]
    public class WebhookConfigurationController : Controller
    {
        private readonly IWebhookConfigurationService webhookConfigurationService;
        private readonly IRecordAuditEventsService audit;
        private readonly ILogger<WebhookConfigurationController> logger;
        private readonly IAuthorizationHandler authorizationHandler;

        public WebhookConfigurationController(IWebhookConfigurationService webhookConfigurationService,
                                              IRecordAuditEventsService audit,
                                              ILogger<WebhookConfigurationController> logger,
                                              IAuthorizationHandler authorizationHandler)
        {
            // These checks throw ArgumentNullException while the controller is being built, so the
            // actions can use every dependency without null checks.
            this.webhookConfigurationService = webhookConfigurationService ?? throw new ArgumentNullException(nameof(webhookConfigurationService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        [HttpGet]
        [ProducesResponseType(typeof(WebhookConfigurationDto), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public async Task<IActionResult> GetWebhookConfiguration()
        {
            // The configuration is loaded before authorization because CanView judges the loaded
            // object, so the service read runs even for callers who are later refused.
            var config = await webhookConfigurationService.GetWebhookConfiguration();
            var authorizationResult = await authorizationHandler.CanView(config);
            if (!authorizationResult.IsAuthorized)
            {
                // Both identifiers are All because the configuration is treated as one resource
                // rather than a set of items.
                audit.RecordUnauthorizedFailure(AuditActions.ActionGetWebhookConfiguration,
                                                AuditableResourceType.WebhookConfiguration,
                                                AuditResourceIdentifier.All,
                                                AuditResourceIdentifier.All);
                // Answers with 401 and sends the handler's failure advice as the body.
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            audit.RecordSuccess(AuditActions.ActionGetWebhookConfiguration,
                                AuditableResourceType.WebhookConfiguration,
                                AuditResourceIdentifier.All,
                                AuditResourceIdentifier.All,
                                new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessGetWebhookConfiguration, audit.GetResourceActor().DisplayName));
            // The service model is converted to the DTO shape declared in the response attribute
            // before it is returned.
            return Ok(config.ToDto());
        }

        [HttpPut]
        [ProducesResponseType(typeof(WebhookConfigurationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        [Produces("application/json")]
        public async Task<IActionResult> UpdateWebhookConfiguration([FromBody] WebhookConfigurationDto updatedWebhookConfiguration)
        {
            // A null body means the request had no configuration to bind, and it is rejected
            // before any mapping or authorization.
            if (updatedWebhookConfiguration == null)
            {
                audit.RecordFailure(AuditActions.ActionUpdateWebhookConfiguration,
                                    AuditableResourceType.WebhookConfiguration,
                            "",
                            "");
                return BadRequest("Missing Webhook Configuration");
            }

            // The DTO is mapped first so that CanUpdate judges the proposed values, not the stored
            // ones.
            var updatedConfiguration = updatedWebhookConfiguration.ToService();
            var authorizationResult = await authorizationHandler.CanUpdate(updatedConfiguration);
            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(AuditActions.ActionUpdateWebhookConfiguration,
                                                AuditableResourceType.WebhookConfiguration,
                                                string.Empty,
                                                AuditResourceIdentifier.All);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The service is called only after authorization passes, so a refused caller never
            // reaches the update.
            var result = await webhookConfigurationService.UpdateWebhookConfiguration(updatedConfiguration);
            if (result.Succeeded)
            {
                audit.RecordSuccess(AuditActions.ActionUpdateWebhookConfiguration,
                                    AuditableResourceType.WebhookConfiguration,
                                    "",
                                    AuditResourceIdentifier.All,
                                    new CYDETRA.Audit.FormattedString(AuditDescriptions.SuccessUpdateWebhookConfiguration, audit.GetResourceActor().DisplayName));
                return Ok();
            }

            // The error is logged with event id 4013 and one empty argument to the message
            // constant.
            logger.LogError(4013, MessageConstants.CannotUpdateWebhook,
                "");
            audit.RecordFailure(AuditActions.ActionUpdateWebhookConfiguration,
                                AuditableResourceType.WebhookConfiguration,
                                "",
                                "");
                
            // Returns the first error's description. If the result carries no errors,
            // FirstOrDefault gives null, and the 400 then has no message.
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }
    }
}
