/*
 * Answers two health questions: can the identity server's discovery document be fetched, and did
 * the current request reach the UI over HTTPS? The server check goes through the discovery
 * service. It turns both error responses and thrown exceptions into a failed result with a logged
 * message, so those failures come back as results rather than exceptions. The UI check reads the
 * ambient HttpContext, so it must run inside a request.
 */
using System;
using GalviZa.Manager.UI.Services;
using Microsoft.AspNetCore.Http;
using GalviZa.Manager.Models;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace GalviZa.Manager.Services
{
    public class HealthCheckService : IHealthCheckService
    {
        private readonly ILogger<HealthCheckService> logging;
        private readonly IDiscoveryService discoveryService;
        private readonly IHttpContextAccessor httpContextAccessor;

        public HealthCheckService(ILogger<HealthCheckService> logging, IDiscoveryService discoveryService, IHttpContextAccessor httpContextAccessor)
        {
            this.logging = logging ?? throw new ArgumentNullException(nameof(logging));
            this.discoveryService = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }
        public async Task<IdentityServerHealthCheckResult> CheckIdentityServer(string authorityUrl)
        {
            logging.LogInformation("CheckIdentityServer " + authorityUrl);
            // Building the request happens inside the try, so a null authorityUrl, which makes
            // StartsWith throw, also ends as Failed with that exception's message.
            try
            {
                var discoRequests = CreateDiscoveryRequests(authorityUrl);
                var response = await discoveryService.GetDiscoveryDocument(discoRequests);
             
                if (response.IsError)
                {
                    logging.LogError("CheckIdentityServer " + authorityUrl + " failed because " + response.Error);
                }
                return response.IsError ? IdentityServerHealthCheckResult.Failed(response.Error) : IdentityServerHealthCheckResult.Success();
            }
            catch (Exception ex)
            {
                logging.LogError("CheckIdentityServer " + authorityUrl + " failed because " + ex.Message);
                return IdentityServerHealthCheckResult.Failed(ex.Message);
            }
        }

        private DiscoveryDocumentRequest CreateDiscoveryRequests(string authorityUrl)
        {
            return new DiscoveryDocumentRequest
            {
                Address = authorityUrl,
                Policy =
                {
                    RequireHttps = authorityUrl.StartsWith("https", StringComparison.InvariantCultureIgnoreCase),
                    ValidateIssuerName = false,
                    ValidateEndpoints = false
                }
            };
        }

        public UiHealthCheckResult CheckUi()
        {
            var context = httpContextAccessor.HttpContext;
            var path = context.Request.PathBase.Value;
            logging.LogInformation("CheckUi " + path);
            // IsHttps reflects the scheme as this app sees the request, so plain HTTP yields
            // Failed with a warning message.
            var isHttps = context.Request.IsHttps;
            if (!isHttps)
            {
                return UiHealthCheckResult.Failed("AdminUI is running over HTTP. We strongly recommend using HTTPS (TLS)");
            }
            return UiHealthCheckResult.Success();
        }
    }
}
