using System;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.Controllers;

/// <summary>
/// Controller to manage the displaying of license info
/// </summary>
// Another generation: its routes are served by GalviZa.Manager.UI.Controllers.LicenseInfoController.
[NonController]
public class LicenseInfoController : Controller
{
    private readonly ILicenseValidationService licenseValidationService;
    private readonly IAuthorizationHandler authorizationHandler;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// LicenseInfoController constructor
    /// </summary>
    /// <param name="licenseValidationService">Service to get license data</param>
    /// <param name="authorizationHandler">Service to get check licenseInfo authorization</param>
    /// <param name="systemClock">Time provider</param>
    public LicenseInfoController(ILicenseValidationService licenseValidationService, IAuthorizationHandler authorizationHandler, TimeProvider systemClock)
    {
        // The TimeProvider is injected rather than reading the system time directly, so expiry can
        // be evaluated against a controlled clock.
        this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        this.timeProvider = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
    }

    /// <summary>
    /// Licence info endpoint
    /// </summary>
    /// <returns>LicenseInfoOptions</returns>
    [HttpGet("license")]
    [ProducesResponseType(typeof(LicenseInfoOptions), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<IActionResult> License()
    {
        //Get license data to set as the resource for the authorization policy 
        var licenseData = await licenseValidationService.GetLicenseData();

        //Check the can view authorization policy
        var auth = await this.authorizationHandler.CanView(licenseData);

        //Return 401 if the user is not allowed to access this endpoint
        if (!auth.IsAuthorized) return this.Unauthorized(auth.FailureAdvice);

        //Map license data to the model returned to the caller
        return Ok(
            new LicenseInfoOptions
            {
                LicenseType = licenseData.LicenseType,
                Organisation = licenseData.AuthorityURL,
                IsExpired = licenseData.ExpiryDate.HasValue && licenseData.ExpiryDate.Value < this.timeProvider.GetUtcNow(),
                IsInGracePeriod = licenseData.IsInGracePeriod,
                GracePeriodExpiry = licenseData.GracePeriodExpiry,
                MaxUsers = licenseData.MaxUsers,
                MaxClients = licenseData.MaxClients,
                UserQuotaRemaining = licenseData.UserQuotaRemaining,
                ClientQuotaRemaining = licenseData.ClientQuotaRemaining,
            });
    }
}
