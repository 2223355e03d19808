/*
 * Calls an external webhook endpoint on behalf of a caller, authenticated with an OAuth
 * client-credentials token. ExecuteWebhook first asks GetAccessToken for a token. GetAccessToken
 * reads the client id and secret from the webhook store, loads the discovery document from the
 * configured authority, and requests a token from the endpoint that document names. With the token
 * set as a bearer header, the DTO is sent as a POST or DELETE. Each call repeats the discovery and
 * token requests, since nothing is cached here.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class WebhookService : IWebhookService
    {
        readonly IHttpClientFactory httpClientFactory;
        readonly IWebhookStore webhookStore;
        readonly IAdminUIConfiguration configuration;
        readonly ILogger<WebhookService> logger;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public WebhookService(IHttpClientFactory httpClientFactory, IAdminUIConfiguration configuration, ILogger<WebhookService> logger, IWebhookStore webhookStore)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.webhookStore = webhookStore ?? throw new ArgumentNullException(nameof(webhookStore));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Returns false, without calling the endpoint, when no token could be obtained, and also
        /// on a non-success HTTP status. An HttpAction other than POST or DELETE throws instead.
        /// </summary>
        public async Task<bool> ExecuteWebhook<TDto>(TDto data) where TDto : BaseWebhookDataDto
        {
            string accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                return false;
            }

            HttpClient client = httpClientFactory.CreateClient();
            client.SetBearerToken(accessToken);

            // Serialized using the generic type TDto, so the properties of TDto are what get
            // written.
            string jsonStr = JsonSerializer.Serialize(data);

            HttpResponseMessage httpResponse;

            switch (data.HttpAction)
            {
                case WebhookHTTPType.POST:
                    httpResponse = await client.PostAsync(data.EndpointUrl, new StringContent(jsonStr, Encoding.UTF8, "application/json"));
                    break;
                case WebhookHTTPType.DELETE:
                    // DELETE sends no body; the session id becomes the last path segment, so
                    // EndpointUrl "E" and ServerSideSessionId "42" give "E/42".
                    httpResponse = await client.DeleteAsync(data.EndpointUrl + "/" + data.ServerSideSessionId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(data.HttpAction));
            }

            // Failures are only logged with the status code; the response body is not read.
            if (httpResponse.IsSuccessStatusCode)
            {
                return true;
            }

            logger.LogError($"Error during webhook call. Status Code: {httpResponse.StatusCode}");
            return false;
        }

        /// <summary>
        /// Returns null on any discovery or token error, after logging it. ExecuteWebhook treats
        /// that null as a failed call.
        /// </summary>
        async Task<string> GetAccessToken()
        {
            HttpClient http = httpClientFactory.CreateClient();

            WebhookConfiguration webhookConfiguration = await webhookStore.GetWebhookConfiguration();

            // The discovery URL is built by appending the standard OpenID configuration path to
            // AuthorityUrl. Whether HTTPS is enforced comes from RequireHttpsMetadata.
            DiscoveryDocumentResponse doc = await GetDiscoDocument(http, new DiscoveryDocumentRequest
            {
                Address = configuration.AuthorityUrl + "/.well-known/openid-configuration",
                Policy = new DiscoveryPolicy
                {
                    RequireHttps = configuration.RequireHttpsMetadata
                }
            });

            if (doc.IsError)
            {
                logger.LogError($"Error return from discovery document. Error Type: {doc.ErrorType}. Error: {doc.Error}");
                return null;
            }

            // The token endpoint comes from the discovery document, and the credentials come from
            // the stored webhook configuration.
            TokenResponse tokenResponse = await RequestClientCredentialsTokenAsync(http,
                new ClientCredentialsTokenRequest()
                {
                    Address = doc.TokenEndpoint,
                    ClientId = webhookConfiguration.ClientId,
                    ClientSecret = webhookConfiguration.ClientSecret
                });

            if (!tokenResponse.IsError)
            {
                return tokenResponse.AccessToken;
            }

            logger.LogError(
                $"Error during webhook token request. Error Type: {tokenResponse.ErrorType}. Error: {tokenResponse.Error}");
            return null;
        }

        /// <summary>
        /// Virtual so a derived class can replace the network call and supply its own discovery
        /// response.
        /// </summary>
        protected virtual async Task<DiscoveryDocumentResponse> GetDiscoDocument(HttpClient client, DiscoveryDocumentRequest discoDocRequest)
        {
            return await client.GetDiscoveryDocumentAsync(discoDocRequest);
        }

        /// <summary>
        /// Virtual for the same reason, letting a derived class supply the token response.
        /// </summary>
        protected virtual async Task<TokenResponse> RequestClientCredentialsTokenAsync(HttpClient client, ClientCredentialsTokenRequest request)
        {
            return await client.RequestClientCredentialsTokenAsync(request);
        }
    }
}
