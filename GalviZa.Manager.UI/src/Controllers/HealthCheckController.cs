using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Services;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Controllers
{
    /// <summary>
    /// Class HealthCheckController.
    /// Implements the <see cref="Microsoft.AspNetCore.Mvc.Controller" />
    /// </summary>
    /// <seealso cref="Microsoft.AspNetCore.Mvc.Controller" />
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.HealthCheckController.
    [NonController]
    public class HealthCheckController : Controller
    {
        /// <summary>
        /// The health check service
        /// </summary>
        private readonly IHealthCheckService healthCheckService;
        /// <summary>
        /// The configuration
        /// </summary>
        private readonly IAdminUIConfiguration configuration;
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<HealthCheckController> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HealthCheckController" /> class.
        /// </summary>
        /// <param name="healthCheckService">The health check service.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// healthCheckService
        /// or
        /// configuration
        /// or
        /// logger
        /// </exception>
        public HealthCheckController(IHealthCheckService healthCheckService, IAdminUIConfiguration configuration,
            ILogger<HealthCheckController> logger)
        {
            this.healthCheckService = healthCheckService ?? throw new ArgumentNullException(nameof(healthCheckService));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Will check if AdminUI can connect to IdentityServer
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        public async Task<IActionResult> CheckIdentityServer()
        {
            // The cast throws InvalidCastException unless the configuration object also implements
            // IAdminUISettings. AuthorityUrl is the only input to the check.
            var result = await healthCheckService.CheckIdentityServer(((IAdminUISettings)configuration).AuthorityUrl);

            if (result.Succeeded)
            {
                logger.LogInformation("IdentityServer is reachable");
                return Ok();
            }

            // Error is interpolated into the message, so it is logged as flat text rather than as
            // a structured property.
            logger.LogError($"IdentityServer is NOT reachable because {result.Error}");

            // 503 marks the identity server as unavailable, and the error text goes back to the
            // caller as the body.
            return StatusCode(503, result.Error);
        }

        /// <summary>
        /// Checks the user interface.
        /// </summary>
        /// <returns>IActionResult.</returns>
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

            logger.LogError($"UI check failed because {result.Error}");
            // A failed UI check still answers 200. Success returns no body, so callers must read
            // the body to tell the two apart.
            return Ok(result.Error);
        }
    }
}
