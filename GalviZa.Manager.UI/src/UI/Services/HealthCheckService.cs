/*
 * Runs three independent health checks: whether the identity provider's discovery document can be
 * fetched, whether the API answers its nop endpoint, and whether the current request came over
 * HTTPS. Each check logs what it tests and returns a result object, turning exceptions and error
 * responses into Failed results carrying a message.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;
using GalviZa.Manager.UI.Models;
using IdentityModel;
using IdentityModel.Client;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.Services;

public class HealthCheckService : IHealthCheckService
{
    private readonly ILogger<HealthCheckService>  logging;
    private readonly IDiscoveryService            discoveryService;
    private readonly IHttpContextAccessor         httpContextAccessor;
    private readonly System.Net.Http.HttpClient               client;

    public HealthCheckService(
        IHttpClientFactory clientFactory,
        ILogger<HealthCheckService> logging,
        IDiscoveryService discoveryService,
        IHttpContextAccessor httpContextAccessor)
    {
        clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        this.logging  = logging       ?? throw new ArgumentNullException(nameof(logging));
        this.discoveryService  = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        client      = clientFactory.CreateClient();
    }

    public async Task<IdentityServerHealthCheckResult> CheckIdentityServer(string authorityUrl)
    {
        logging.LogInformation("CheckIdentityServer " + authorityUrl);

        try
        {
            // A null authority URL throws inside CreateDiscoveryRequests and lands in the catch
            // below as a failed result.
            var discoveryResponse = await discoveryService.GetDiscoveryDocument(CreateDiscoveryRequests(authorityUrl));

            if (discoveryResponse.IsError)
            {
                logging.LogError($"CheckIdentityServer " + authorityUrl + " failed because " + discoveryResponse.Error);
            }
            return discoveryResponse.IsError ? IdentityServerHealthCheckResult.Failed(discoveryResponse.Error) : IdentityServerHealthCheckResult.Success();
        }
        catch (Exception ex)
        {
            logging.LogError($"CheckIdentityServer " + authorityUrl + " failed because " + ex.Message);
            return IdentityServerHealthCheckResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// HTTPS is required only for an https authority, compared ignoring case; issuer and endpoint
    /// validation are off, so a document whose issuer or endpoints differ from the address still
    /// counts as healthy.
    /// </summary>
    private DiscoveryDocumentRequest CreateDiscoveryRequests(string authorityUrl)
    {
        var discoRequest = new DiscoveryDocumentRequest();
        discoRequest.Address = authorityUrl;
        discoRequest.Policy = new DiscoveryPolicy
        {
            RequireHttps = authorityUrl.StartsWith("https", StringComparison.InvariantCultureIgnoreCase),
            ValidateIssuerName = false,
            ValidateEndpoints = false
        };
        return discoRequest;
    }

    public async Task<ApiHealthCheckResult> CheckApi(string apiUrl)
    {
        logging.LogInformation("CheckApi " + apiUrl);

        try
        {
            // Network errors and invalid URLs throw here and become Failed with the exception
            // message.
            var response = await client.GetAsync($"{apiUrl}/system/nop");
            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                // "true" in any letter case marks a community API; anything else, including an
                // empty body, reads as false.
                bool isCommunity = false;
                bool.TryParse(responseString, out isCommunity);
                return ApiHealthCheckResult.Success(isCommunity);
            }

            var (content, error) = await GetAdditionalErrorInformation(response);

            var errorInfo = !string.IsNullOrWhiteSpace(error) ? ", " + error : string.Empty;

            logging.LogError($"CheckApi failed because {response.StatusCode} {response.ReasonPhrase} {content}");

            // For example, a 403 with reason Forbidden and a body starting "Invalid License Key:
            // expired" yields "403 Forbidden, Invalid License Key: expired"; the full body is only
            // logged.
            return ApiHealthCheckResult.Failed($"{(int)response.StatusCode} {response.ReasonPhrase}{errorInfo}");
        }
        catch (Exception ex)
        {
            logging.LogError("CheckApi " + apiUrl + " failed because " + ex.Message);
            return ApiHealthCheckResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Reads the current HttpContext, so this works only while a request is being handled; IsHttps
    /// follows the request scheme as the app sees it.
    /// </summary>
    public UiHealthCheckResult CheckUi()
    {
        var ctx = httpContextAccessor.HttpContext;
        var httpsPath = ctx.Request.PathBase.Value;
        logging.LogInformation("CheckUi " + httpsPath);

        if (!ctx.Request.IsHttps)
        {
            return UiHealthCheckResult.Failed("AdminUI is running over HTTP. We strongly recommend using HTTPS (TLS)");
        }

        return UiHealthCheckResult.Success();
    }

    /// <summary>
    /// Returns the raw body for logging plus a short error: the trimmed HTML title for text/html,
    /// else the trimmed body of a 403 starting with the license key message, else empty. An HTML
    /// page without a title falls through to the license check.
    /// </summary>
    private static async Task<(string content, string error)> GetAdditionalErrorInformation(HttpResponseMessage response)
    {
        if (response?.Content == null)
        {
            return (string.Empty, string.Empty);
        }

        var content = await response.Content.ReadAsStringAsync();

        if (response.Content.Headers?.ContentType?.MediaType == "text/html")
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var errorInfo = doc.DocumentNode.SelectSingleNode("//title");
            if (errorInfo != null)
            {
                return (content, errorInfo.InnerText.Trim());
            }
        }

        if (response.StatusCode == System.Net.HttpStatusCode.Forbidden && content.StartsWith("Invalid License Key:"))
        {
            return (content, content.Trim());
        }

        return (content, string.Empty);
    }
}

public interface IHealthCheckService
{
    Task<IdentityServerHealthCheckResult> CheckIdentityServer(string authorityUrl);
    Task<ApiHealthCheckResult> CheckApi(string apiUrl);
    UiHealthCheckResult CheckUi();
}
