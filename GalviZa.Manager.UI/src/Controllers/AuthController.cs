/*
 * Exposes HTTP endpoints that sign a browser into and out of the admin UI and report the current
 * login state. The licence service's starter-mode check picks the path: in starter mode a fixed
 * local identity is written to the authentication cookie, otherwise the browser is sent to the
 * UI's login route. Logout mirrors this, either clearing only the local cookie or building an
 * end-session URL for the identity provider. Every sign-in and sign-out path ends in a redirect to
 * an address built from the configured UI URL.
 */
using System;
using GalviZa.Manager.UI.Services;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Services;
using IdentityModel;
using IdentityModel.Client;

namespace GalviZa.Manager.Controllers
{
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.AuthController.
    [NonController]
    public class AuthController : Controller
    {
        private readonly IEndSessionEndpointStore endSessionEndpointStore;
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly ILogger<AuthController> logger;
        private readonly ILicenseValidationService licenseValidationService;

        public AuthController(IEndSessionEndpointStore endSessionEndpointStore, IAdminUIConfiguration adminUIConfiguration,
            ILogger<AuthController> logger, ILicenseValidationService licenseValidationService)
        {
            // Each dependency is checked here, so a missing registration fails when the controller
            // is built rather than inside an action.
            this.endSessionEndpointStore = endSessionEndpointStore ?? throw new ArgumentNullException(nameof(endSessionEndpointStore));
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        }

        [HttpGet]
        public async Task<IActionResult> ConditionalLogin()
        {
            // The licence check runs on every call, so a change in licence state affects the next
            // login without a restart.
            var isStarterMode = await licenseValidationService.IsStarterMode();
            if (!isStarterMode)
            {
                return Redirect($"{adminUIConfiguration.UIUrl}/auth/login");
            }

            return await StarterModeLoginAsync();
        }
        
        /// <summary>
        /// Because of Authorize, the redirect to the UI only happens for an already authenticated
        /// user; others get the authentication challenge instead.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Login()
        {
            return Redirect($"{adminUIConfiguration.UIUrl}/auth");
        }

        /// <summary>
        /// Signs in without any external provider, using a hard-coded identity with the name
        /// "Starter Mode" and the admin_api scope.
        /// </summary>
        private async Task<IActionResult> StarterModeLoginAsync()
        {
            var claims = new List<Claim>
            {
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "startermode"),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "Starter Mode"),
                new Claim(JwtClaimTypes.Name, "Starter Mode"),
                new Claim(JwtClaimTypes.Scope, "admin_api")
            };

            // Giving the identity an authentication type is what makes IsAuthenticated return true
            // for it.
            var claimsIdentity = new ClaimsIdentity(
                claims, CookieAuthenticationDefaults.AuthenticationScheme);

            // Empty properties mean no persistence options are set for the cookie.
            await HttpContext.SignInAsync(
                CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(claimsIdentity),
                new AuthenticationProperties());

            return Redirect($"{adminUIConfiguration.UIUrl}/auth");
        }

        /// <summary>
        /// Log out
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Logout()
        {
            var isStarterMode = await licenseValidationService.IsStarterMode();
            // In starter mode there is no provider session, so only the local cookie is removed.
            if (isStarterMode)
            {
                await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

                return Redirect($"{adminUIConfiguration.UIUrl}");
            }


            var url = await endSessionEndpointStore.GetEndSessionUrl();
            // If no end-session URL is available, the user is still signed out locally and
            // returned to the UI root.
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.LogWarning("Unable to load end session URL. Please check if the identity provider supports end session");
                url = $"{adminUIConfiguration.UIUrl}";
            }
            else
            {
                var request = new RequestUrl(url);
                // The stored id_token is passed as a hint so the provider can identify the
                // session, and the UI URL is given as the post-logout target.
                var endSessionUrl = request.CreateEndSessionUrl(
                    idTokenHint: await HttpContext.GetTokenAsync("id_token"),
                    postLogoutRedirectUri: $"{adminUIConfiguration.UIUrl}");

                url = endSessionUrl;
            }

            // No scheme is named, so the default sign-out scheme applies.
            await HttpContext.SignOutAsync();

            return Redirect(url);
        }

        [HttpGet]
        public IActionResult IsAuthenticated()
        {
            if (HttpContext.User.Identity.IsAuthenticated)
            {
                // Username is null when the user has no Name claim; a starter-mode login always
                // has one.
                var userName = HttpContext?.User?.Claims?.FirstOrDefault(x => x.Type == JwtClaimTypes.Name)?.Value;
                return Ok(new IsAuthenticatedModel { IsAuthenticated = true, Username = userName });
            }

            return Ok(new IsAuthenticatedModel { IsAuthenticated = false });
        }
    }
}
