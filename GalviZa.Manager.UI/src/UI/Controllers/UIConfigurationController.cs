/*
 * Serves one JSON snapshot of the admin UI's settings. Get first checks the caller against an
 * empty UIOptions. It then gathers feature flags, enabled webhooks, the read-only state of each
 * store, SAML capability, language options and audit availability into a new UIOptions and returns
 * it with 200. The audit flag is fixed when the controller is constructed; every other value is
 * read from the injected services on each call to Get.
 */
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Stubs.Audit;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Controllers;

/// <summary>
/// The [controller] token resolves to "UIConfiguration", so Get answers GET /UIConfiguration.
/// </summary>
[Route("[controller]")]
public class UIConfigurationController : Controller
{
    private readonly IAdminUIConfiguration adminUiConfiguration;
    private readonly IWebhookStore webhookStore;
    private readonly IAuthorizationHandler authorizationHandler;
    private readonly IFeatureFlagService featureFlagService;
    private readonly IAccessPolicyStore accessPolicyStore;
    private readonly IStarterModeConsentStore starterModeConsentStore;
    private readonly IDatabaseValidator databaseValidator;
    /// <summary>
    /// True only when an audit recorder is registered and its runtime type is not exactly
    /// StubRecordAuditEventsService; it is sent to clients as EnableAuditing.
    /// </summary>
    private readonly bool validAuditService;

    public UIConfigurationController(IAdminUIConfiguration adminUiConfiguration, IWebhookStore webhookStore, 
        IFeatureFlagService featureFlagService, IAuthorizationHandler authorizationHandler, IAccessPolicyStore accessPolicyStore,
        IStarterModeConsentStore starterModeConsentStore,
        IServiceProvider serviceProvider, IDatabaseValidator databaseValidator)
    {
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        this.webhookStore = webhookStore ?? throw new ArgumentNullException(nameof(webhookStore));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        this.featureFlagService = featureFlagService ?? throw new ArgumentNullException(nameof(featureFlagService));
        this.accessPolicyStore = accessPolicyStore ?? throw new ArgumentNullException(nameof(accessPolicyStore));
        this.starterModeConsentStore = starterModeConsentStore ?? throw new ArgumentNullException(nameof(starterModeConsentStore));
        this.databaseValidator = databaseValidator ?? throw new ArgumentNullException(nameof(databaseValidator));

        // GetService returns null rather than throwing when nothing is registered, so a missing
        // audit service yields false instead of failing construction. ReferenceEquals on the Type
        // objects matches the exact stub type only, so a class derived from the stub counts as a
        // real service.
        var recordAuditEventsService = serviceProvider.GetService<IRecordAuditEventsService>();
        validAuditService = recordAuditEventsService is not null &&
                            !ReferenceEquals(recordAuditEventsService.GetType(), typeof(StubRecordAuditEventsService));
    }

    [HttpGet]
    [ProducesResponseType(typeof(UIOptions), 200)]
    [Produces("application/json")]
    public async Task<IActionResult> Get()
    {
        var uiOptions = new UIOptions();
        // The check runs on a blank UIOptions before any store or service is read, so an
        // unauthorized caller gets 401 with the handler's advice and no configuration work is
        // done.
        var canViewUiOptions = await authorizationHandler.CanView(uiOptions);
        if (!canViewUiOptions.IsAuthorized)
        {
            return Unauthorized(canViewUiOptions.FailureAdvice);
        }

        // These enabled webhook names set the reset flags below: ResetPasswordConfigured is true
        // only if PasswordReset is among them, and ResetMfaConfigured only if MfaReset is.
        var webhooks = await webhookStore.GetEnabledWebhooks();
        bool samlCapable;
        try
        {
            // Only a SqliteException is absorbed, reporting SAML persistence as unavailable; any
            // other exception from the validator propagates out of Get.
            samlCapable = databaseValidator.IsSamlCapable();
        }
        catch (SqliteException)
        {
            samlCapable = false;
        }

        // Each persistence flag is the inverse of its store's IsReadOnly. A null language list
        // becomes an empty array; otherwise each language becomes a LanguageOption keyed by Name
        // with a label such as "German (Deutsch)" built from DisplayName and NativeName.
        // DotNetNineOrLater probes the loaded OpenIdConnectOptions type by reflection for a
        // PushedAuthorizationBehavior property, so it follows the assembly present at run time.
        uiOptions = new UIOptions
        {
            FeatureFlagOptions = new FeatureFlagOptionsDto
            {
                AddUserPassword = featureFlagService.IsAddUserPasswordEnabled(),
                DefaultUserValidation = featureFlagService.IsDefaultUserValidationEnabled(),
                EnforcerAuthorizationEnabled = featureFlagService.IsEnforcerAuthorizationEnabled(),
                EnableSharedScopes = featureFlagService.IsSharedScopesEnabled(),
                SessionManagementEnabled = featureFlagService.IsSessionManagementEnabled(),
                DynamicAuthenticationFlag = featureFlagService.GetDynamicAuthenticationFlag(),
                EnableRoleClaims = featureFlagService.AreRoleClaimsEnabled()
            },
            SamlPersistenceAvailable = samlCapable,
            ResetPasswordConfigured = webhooks.Contains(WebhookNames.PasswordReset),
            ResetMfaConfigured = webhooks.Contains(WebhookNames.MfaReset),
            PolicyPersistence = !accessPolicyStore.IsReadOnly,
            WebhookPersistence = !webhookStore.IsReadOnly,
            StarterModePersistence = !starterModeConsentStore.IsReadOnly,
            SupportedLanguages = adminUiConfiguration.SupportedLanguages switch
            {
                null => [],
                _ => adminUiConfiguration.SupportedLanguages.Select(language =>
                    new LanguageOption(language.Name, $"{language.DisplayName} ({language.NativeName})")).ToArray()
            },
            EnableAuditing = validAuditService,
            CustomGrantTypes = adminUiConfiguration.CustomGrantTypes ?? [],
            RequireEmailInUsers = adminUiConfiguration.UsernamePolicy.RequireEmail,
            DotNetNineOrLater = typeof(Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectOptions)
            .GetProperty("PushedAuthorizationBehavior") != null
        };
        return Ok(uiOptions);
    }
}
