/*
 * Health probes for the admin UI. CheckIdentityServer asks the health service to check the
 * configured authority URL, and CheckUi runs the service's synchronous UI check. Each probe logs
 * its outcome. A failed identity server check becomes a 503 carrying the error text, while a
 * failed UI check is still answered with 200 and the error text as the body.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// Health check controller.
    /// </summary>
    public class HealthCheckController : Controller
    {
        private readonly IHealthCheckService healthCheckService;
        private readonly IAdminUIConfiguration configuration;
        private readonly ILogger<HealthCheckController> logger;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HealthCheckController(IHealthCheckService healthCheckService, IAdminUIConfiguration configuration, ILogger<HealthCheckController> logger)
        {
            this.healthCheckService = healthCheckService ?? throw new ArgumentNullException(nameof(healthCheckService));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Checks if the IdentityServer is reachable.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        public async Task<IActionResult> CheckIdentityServer()
        {
            // The authority URL is read from configuration on each call, not stored in this
            // controller.
            var result = await healthCheckService.CheckIdentityServer(configuration.AuthorityUrl);

            if (result.Succeeded)
            {
                logger.LogInformation("IdentityServer is reachable");
                return Ok();
            }

            logger.LogError("IdentityServer is NOT reachable because " + result.Error);
            // Returns status 503 with the error string as the body; success above returns an empty
            // 200.
            return StatusCode(503, result.Error);
        }

        /// <summary>
        /// Performs UI checking
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        public IActionResult CheckUi()
        {
            var result = healthCheckService.CheckUi();

            if (result.Succeeded)
            {
                logger.LogInformation("UI check succeeded");
                return Ok();
            }

            logger.LogError("UI check failed because " + result.Error);
            // Success returns an empty 200, so a non-empty body is what marks this check as
            // failed.
            return Ok(result.Error);
        }
    }
}
