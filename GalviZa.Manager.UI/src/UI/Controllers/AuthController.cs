/*
 * Drives cookie sign-in and sign-out for the admin UI, checking the license state at each login
 * and logout. In starter mode, ConditionalLogin signs in a fixed local identity under the cookie
 * scheme, and Logout clears only that cookie. Otherwise, login goes through the UI's login route
 * and the authorized Login action, and Logout sends the browser to the identity provider's
 * end-session endpoint. Every redirect is built from the configured UI URL. IsAuthenticated
 * reports the session state plus the "name" claim, which the starter identity also sets.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Services;
using IdentityModel.Client;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// MVC controller handling login and logout flows.
    /// </summary>
    public class AuthController : Controller
    {
        /// <summary>
        /// Supplies the identity provider's end-session URL; a blank result makes Logout fall back
        /// to the UI URL.
        /// </summary>
        private readonly IEndSessionEndpointStore endSessionEndpointStore;
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly ILogger<AuthController> logger;
        /// <summary>
        /// Queried on each ConditionalLogin and Logout call rather than held as a flag in this
        /// controller.
        /// </summary>
        private readonly ILicenseValidationService licenseValidationService;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AuthController(IEndSessionEndpointStore endSessionEndpointStore,
            IAdminUIConfiguration adminUIConfiguration, ILogger<AuthController> logger, ILicenseValidationService licenseValidationService)
        {
            this.endSessionEndpointStore = endSessionEndpointStore ?? throw new ArgumentNullException(nameof(endSessionEndpointStore));
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        }

        /// <summary>
        /// Endpoint creating starter mode fake identity.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ConditionalLogin()
        {
            // check license status
            var isStarter = await licenseValidationService.IsStarterMode();

            // Outside starter mode the UI's own login route takes over, and this action issues no
            // challenge itself.
            if (!isStarter) return Redirect($"{adminUIConfiguration.UIUrl}/auth/login");

            return await StarterModeLoginAsync();
        }

        /// <summary>
        /// Login endpoint.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Login()
        {
            // Redirect to UI
            return Redirect($"{adminUIConfiguration.UIUrl}/auth");
        }

        private async Task<IActionResult> StarterModeLoginAsync()
        {
            // The first two claim types are the URIs behind ClaimTypes.NameIdentifier and
            // ClaimTypes.Name. The plain "name" claim is the one IsAuthenticated reads, so it
            // reports "Starter Mode" as the username.
            var claims = new List<Claim>
            {
                new("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "startermode"),
                new("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "Starter Mode"),
                new("name", "Starter Mode"),
                new("scope", "admin_api")
            };

            // Passing a non-empty authentication type makes ClaimsIdentity.IsAuthenticated true;
            // without it the cookie would carry an anonymous identity.
            var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(identity), new AuthenticationProperties());

            return Redirect($"{adminUIConfiguration.UIUrl}/auth");
        }

        /// <summary>
        /// Logout endpoint. Clears the local session and redirects to Token Server for central logout.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Logout()
        {
            var isStarter = await licenseValidationService.IsStarterMode();
            if (isStarter)
            {
                // Starter mode has no external provider session, so only the local cookie is
                // cleared and no end-session round trip is made.
                await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
                var url = $"{adminUIConfiguration.UIUrl}";
                return Redirect(url);
            }

            var endSessionUrl = await endSessionEndpointStore.GetEndSessionUrl();

            string redirectUrl;
            if (string.IsNullOrWhiteSpace(endSessionUrl))
            {
                logger.LogWarning("Unable to load end session URL. Please check if the identity provider supports end session");
                redirectUrl = adminUIConfiguration.UIUrl;
            }
            else
            {
                var request = new RequestUrl(endSessionUrl);

                // Read before the sign-out below, while the session still holds its saved tokens.
                // IdentityModel adds it as id_token_hint and adds the UI URL as
                // post_logout_redirect_uri.
                var idToken = await HttpContext.GetTokenAsync("id_token");

                redirectUrl = request.CreateEndSessionUrl(idToken, adminUIConfiguration.UIUrl);
            }

            // Signs out of the default scheme, unlike the starter branch, which names the cookie
            // scheme explicitly.
            await HttpContext.SignOutAsync();

            return Redirect(redirectUrl);
        }

        /// <summary>
        /// Determines if the user has an active session.
        /// </summary>
        [HttpGet]
        public IActionResult IsAuthenticated()
        {
            if (HttpContext.User.Identity.IsAuthenticated)
            {
                // Null when no "name" claim exists; the chained null checks keep that case from
                // throwing.
                var username = HttpContext?.User?.Claims?.FirstOrDefault(x => x.Type == "name")?.Value;
                return Ok(new IsAuthenticatedModel {IsAuthenticated = true, Username = username});
            }

            return Ok(new IsAuthenticatedModel {IsAuthenticated = false});
        }
    }
}
