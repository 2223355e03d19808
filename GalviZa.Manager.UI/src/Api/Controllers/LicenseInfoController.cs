/*
 * Returns licence details only to callers allowed to view them. It loads the licence data, asks
 * the authorization handler whether that licence may be viewed, and answers with either a refusal
 * or a small JSON summary. The NonController attribute keeps MVC from discovering this class as a
 * controller.
 */
using GalviZa.Manager.Api.Authorization;
using GalviZa.Manager.Models;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Api.Models;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using Microsoft.AspNetCore.Mvc;
using System;

namespace GalviZa.Manager.Api.Controllers
{
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.LicenseInfoController.
    [NonController]
    public class LicenseInfoController : Controller
    {
        private readonly ILicenseValidationService licenseValidationService;
        private readonly IAuthorizationHandler authorizationHandler;

        public LicenseInfoController(ILicenseValidationService licenseValidationService, IAuthorizationHandler authorizationHandler)
        {
            // Null dependencies make construction fail straight away, rather than when License is
            // first called.
            this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        [HttpGet("license")]
        [ProducesResponseType(typeof(LicenseInfoOptions), 200)]
        [Produces("application/json")]
        public async System.Threading.Tasks.Task<IActionResult> License()
        {
            // The licence is loaded before the check because CanView judges access against this
            // licence object.
            var license = await licenseValidationService.GetLicenseData();

            //check authorisation
            var authorisation = await this.authorizationHandler.CanView(license);

            if (!authorisation.IsAuthorized)
            {
                // Produces a 401 response whose body is the handler's FailureAdvice.
                return this.Unauthorized(authorisation.FailureAdvice);
            }

            // Organisation is filled from the licence's AuthorityURL.
            return this.Ok(new LicenseInfoOptions
            {
                LicenseType = license.LicenseType,
                Organisation = license.AuthorityURL,
                IsInGracePeriod = license.IsInGracePeriod,
                GracePeriodExpiry = license.GracePeriodExpiry
            });
        }
    }
}
