using GalviZa.Manager.Api;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers;

/// <summary>
/// Controller for access to license information.
/// </summary>
public class LicenseInfoController : Controller
{
    private readonly ILicenseValidationService licenseValidationService;
    private readonly IAuthorizationHandler authorizationHandler;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseInfoController"/> class.
    /// </summary>
    /// <param name="licenseValidationService">An instance of <see cref="ILicenseValidationService"/> for obtaining license data.</param>
    /// <param name="authorizationHandler">An instance of <see cref="IAuthorizationHandler"/> for authorization checks.</param>
    /// <param name="systemClock">An instance of <see cref="TimeProvider"/> for obtaining time constructs.</param>
    public LicenseInfoController(ILicenseValidationService licenseValidationService, IAuthorizationHandler authorizationHandler, TimeProvider systemClock)
    {
        this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        timeProvider = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
    }

    /// <summary>
    /// Retrieves license information.
    /// </summary>
    /// <returns>An <see cref="OkObjectResult"/> object containing license information in a JSON format.</returns>
    [HttpGet("license")]
    [ProducesResponseType(typeof(LicenseInfoOptions), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<IActionResult> License()
    {
        // Licence data is loaded before the check because CanView takes the licence itself as the
        // resource being judged.
        var license = await licenseValidationService.GetLicenseData();

        var hasViewPermisions = await authorizationHandler.CanView(license);

        if (!hasViewPermisions.IsAuthorized)
        {
            // The handler's failure advice becomes the 401 body, and no licence field is returned.
            return Unauthorized(hasViewPermisions.FailureAdvice);
        }

        // Expiry is judged against the injected TimeProvider with a strict comparison, so an
        // expiry exactly equal to the current time still counts as not expired. The other fields
        // are copied from the licence as they stand.
        return Ok(new LicenseInfoOptions
        {
            LicenseType = license.LicenseType,
            Organisation = license.AuthorityURL,
            ExpirationDate = license.ExpiryDate,
            IsExpired = license.ExpiryDate < timeProvider.GetUtcNow(),
            IsInGracePeriod = license.IsInGracePeriod,
            GracePeriodExpiry = license.GracePeriodExpiry,
            MaxUsers = license.MaxUsers,
            MaxClients = license.MaxClients,
            UserQuotaRemaining = license.UserQuotaRemaining,
            ClientQuotaRemaining = license.ClientQuotaRemaining
        });
    }
}
