/*
 * Handles a PUT that records consent to starter mode, but only once the demo licence has expired.
 * It then checks authorization, asks the consent store to create the consent, and logs and audits
 * the result. Each exit returns its own status code: 201, 400 or 401.
 */
using GalviZa.Manager.BusinessLogic;
using Constants = GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CYDETRA.Audit;
using System;
using System.Threading.Tasks;

namespace AdminUI.Features.StarterMode
{
    [Route("[controller]")]
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.StarterModeController.
    [NonController]
    public class StarterModeController(
        IStarterModeConsentStore starterModeStore,
        ILicenseValidationService licenseValidationService,
        Microsoft.Extensions.Logging.ILogger<StarterModeController> logger,
        IRecordAuditEventsService audit,
        GalviZa.Manager.Authorization.IAuthorizationHandler authorizationHandler) : Controller
    {
        /// <summary>
        /// Each dependency is null-checked at construction, so a missing registration fails when
        /// the controller is built rather than on first use.
        /// </summary>
        private readonly IStarterModeConsentStore starterModeStore = starterModeStore ?? throw new ArgumentNullException(nameof(starterModeStore));
        private readonly ILicenseValidationService licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        private readonly Microsoft.Extensions.Logging.ILogger<StarterModeController> logger = logger ?? throw new ArgumentNullException(nameof(logger));
        private readonly IRecordAuditEventsService audit = audit ?? throw new ArgumentNullException(nameof(audit));
        private readonly GalviZa.Manager.Authorization.IAuthorizationHandler authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));

        /// <summary>
        /// Checks run in a fixed order: licence state, then authorization, then the store call. A
        /// licence that is not demo-expired returns 400 before any authorization or audit record.
        /// </summary>
        [HttpPut]
        [ProducesResponseType(201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> Create()
        {
            // True from IsDemoExpired is the only case that lets the request continue.
            bool starterModeMode = await this.licenseValidationService.IsDemoExpired();
            if (!starterModeMode)
            {
                return BadRequest("License is not Demo expired.");
            }

            // An empty consent model is passed, so the handler has no consent data to inspect,
            // only the caller's context.
            var authorizationResult = await this.authorizationHandler.CanCreate(new StarterModeConsentModel { });
            
            if (!authorizationResult.IsAuthorized)
            {
                // The denial is audited with empty resource id and name before a 401 that carries
                // the handler's failure advice.
                audit.RecordUnauthorizedFailure("ActionConsentToStarterMode", Constants.AuditableResourceType.StarterModeConsent,
                    string.Empty, string.Empty);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            try
            {
                // The log entry and the success audit come only after CreateConsent returns. If it
                // throws, control goes to a catch block and neither runs.
                await this.starterModeStore.CreateConsent();
                logger.LogInformation(1003, "Creating Starter Mode consent");
                audit.RecordSuccess("ActionConsentToStarterMode", Constants.AuditableResourceType.User,
                    string.Empty, string.Empty,
                    new FormattedString("SuccessConsentToStarterMode", audit.GetResourceActor().DisplayName, ""));

                // This returns 201 with a location that points back to this Create action, with no
                // route values.
                return CreatedAtAction("Create", null);
            }
            catch (NonAdminUserException)
            {
                logger.LogInformation(4014,
                    "User is not Administrator, Cannot Create Starter Mode consent");

                audit.RecordFailure("ActionConsentToStarterMode", Constants.AuditableResourceType.User,
                    string.Empty, string.Empty);
                return Unauthorized("You are not an administrator.");
            }
            catch (Exception ex)
            {
                // Any other failure is logged, audited as a failure and returned as a 400 that
                // exposes the exception message.
                logger.LogInformation(4005,
                   "Cannot Create Starter Mode consent");
                   audit.RecordFailure("ActionConsentToStarterMode", Constants.AuditableResourceType.User,
                    string.Empty, string.Empty);
                return BadRequest(ex.Message);
            }
        }
    }
}
