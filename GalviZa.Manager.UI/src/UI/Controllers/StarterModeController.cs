/*
 * Records an administrator's consent to starter mode, through a single PUT action that is accepted
 * only when the license check reports an expired demo. The action checks that state first and
 * answers 400 otherwise. It then authorizes creating a new consent model, returning 401 with an
 * audit entry on refusal. Finally it stores the consent and logs and audits the outcome. A
 * NonAdminUserException from the store becomes 401; any other exception becomes 400 carrying the
 * exception message.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers
{
    [Route("[controller]")]
    public class StarterModeController : Controller
    {
        private readonly IStarterModeConsentStore starterModeStore;
        private readonly ILicenseValidationService licenseValidationService;
        private readonly ILogger<StarterModeController> logger;
        private readonly IRecordAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;

        public StarterModeController(
            IStarterModeConsentStore starterModeStore,
            ILicenseValidationService licenseValidationService,
            ILogger<StarterModeController> logger,
            IRecordAuditEventsService audit,
            IAuthorizationHandler authorizationHandler)
        {
            this.starterModeStore = starterModeStore ?? throw new ArgumentNullException(nameof(starterModeStore));
            this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        [HttpPut]
        [ProducesResponseType(201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> Create()
        {
            // The license check runs before authorization, so every caller, authorized or not,
            // gets this 400 while the demo has not expired.
            if (!await licenseValidationService.IsDemoExpired())
            {
                return BadRequest("License is not Demo expired.");
            }

            IAuthorizationResult authResult = await this.authorizationHandler.CanCreate(
                new BusinessLogic.Features.StarterMode.StarterModeConsentModel());
            if (!authResult.IsAuthorized)
            {
                // The unauthorised entry uses the StarterModeConsent resource type, while the
                // success and failure entries below use User.
                audit.RecordUnauthorizedFailure("ActionConsentToStarterMode", AuditableResourceType.StarterModeConsent, "", "");
                return Unauthorized(authResult.FailureAdvice);
            }

            try
            {
                await starterModeStore.CreateConsent();
                // The log line is written only after CreateConsent completes, so it marks a stored
                // consent, not an attempt.
                logger.LogInformation(1003, "Creating Starter Mode consent");
                // The success message is formatted with the current actor's display name from the
                // audit service.
                audit.RecordSuccess("ActionConsentToStarterMode", AuditableResourceType.User,
                "", "", new CYDETRA.Audit.FormattedString("SuccessConsentToStarterMode",
                    audit.GetResourceActor().DisplayName, ""));
                // Passing null route values gives a 201 whose Location points back at this action,
                // with no body.
                return CreatedAtAction(nameof(Create), null);
            }
            catch (NonAdminUserException)
            {
                // This catch must come before the general Exception catch, because C# rejects a
                // specific catch placed after a broader one. Without it, a non-admin refusal would
                // come back as 400 instead of 401.
                logger.LogInformation(4014, "User is not Administrator, Cannot Create Starter Mode consent");
                audit.RecordFailure("ActionConsentToStarterMode", AuditableResourceType.User,
                "", "");
                return Unauthorized("You are not an administrator.");
            }
            catch (Exception e)
            {
                // Every other failure from the store is logged, audited and returned as 400 with
                // the raw exception message as the body.
                logger.LogInformation(4005, "Cannot Create Starter Mode consent");
                this.audit.RecordFailure("ActionConsentToStarterMode", AuditableResourceType.User,
                "", "");
                return BadRequest(e.Message);
            }
        }
    }
}
