/*
 * Builds the UIOptions object for the admin UI. It combines the states of six feature flags,
 * whether the password-reset and MFA-reset webhooks are enabled in the webhook store, and the
 * username policy's RequireEmail setting. Get first asks the authorization handler about an empty
 * UIOptions and returns 401 with the handler's advice if refused. Only after that does it read the
 * store and flags. Nothing is audited in either case, and the constructor throws if any dependency
 * is null.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using IAuthorizationHandler = GalviZa.Manager.Authorization.IAuthorizationHandler;

namespace GalviZa.Manager.Controllers
{
    [Route("[controller]")]
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.UIConfigurationController.
    [NonController]
    public class UIConfigurationController : Controller
    {
        private readonly IWebhookStore webhookStore;
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly IFeatureFlagService featureFlagService;
        private readonly IAdminUIConfiguration adminUIConfiguration;

        public UIConfigurationController(
            IAdminUIConfiguration adminUIConfiguration,
            IWebhookStore webhookStore,
            IFeatureFlagService featureFlagService,
            IAuthorizationHandler authorizationHandler)
        {
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
            this.webhookStore = webhookStore ?? throw new ArgumentNullException(nameof(webhookStore));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
            this.featureFlagService = featureFlagService ?? throw new ArgumentNullException(nameof(featureFlagService));
        }
        
        [HttpGet]
        [ProducesResponseType(typeof(UIOptions), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public async Task<IActionResult> Get()
        {
            var uIOptionsForBuild = new UIOptions();
            // The check uses a blank UIOptions, so the handler's decision cannot depend on flag or
            // webhook values, and a refused caller causes no store read.
            var authResult = await authorizationHandler.CanView(uIOptionsForBuild);
            if (!authResult.IsAuthorized)
            {
                return this.Unauthorized(authResult.FailureAdvice);
            }
            
            // Enabled webhook names are fetched once per request and tested with Contains for each
            // reset flow; if neither name is present, both flags come out false.
            var configuredEnabledWebhooks = await webhookStore.GetEnabledWebhooks();

            // Flags are read from the service on every request; nothing is cached in this
            // controller.
            var uiOptions = new UIOptions
            {
                FeatureFlagOptions = new FeatureFlagOptionsDto
                {
                    AddUserPassword = featureFlagService.IsAddUserPasswordEnabled(),
                    DefaultUserValidation = featureFlagService.IsDefaultUserValidationEnabled(),
                    EnforcerAuthorizationEnabled = featureFlagService.IsEnforcerAuthorizationEnabled(),
                    EnableSharedScopes = featureFlagService.IsSharedScopesEnabled(),
                    SessionManagementEnabled = featureFlagService.IsSessionManagementEnabled(),
                    DynamicAuthenticationFlag = featureFlagService.GetDynamicAuthenticationFlag()
                },
                
                ResetPasswordConfigured = configuredEnabledWebhooks.Contains(WebhookNames.PasswordReset),
                ResetMfaConfigured = configuredEnabledWebhooks.Contains(WebhookNames.MfaReset),
                RequireEmailInUsers = adminUIConfiguration.UsernamePolicy.RequireEmail,
            };
            
            return this.Ok(uiOptions);
        }
    }
}
