/*
 * Builds the front-channel SAML single logout requests that the browser must send to other service
 * providers when a user signs out. GenerateSloUrls loads the stored logout message, skips the
 * client that started the logout, and for each remaining client id looks up the service provider
 * and picks one SLO endpoint. A Redirect endpoint yields a full URL with the generated query
 * string, and a POST endpoint yields the form markup taken from the generated HTML page. Each
 * entry records its binding and the endpoint's origin; clients without a usable endpoint are
 * logged and left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using IdentityServer4.Extensions;
using IdentityServer4.Models;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services.Models;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Stores;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;

namespace IdentityServer4.Saml.Services
{
    /// <inheritdoc />
    public class SamlSignOutUrlGenerationService : ISamlSignOutUrlGenerationService
    {
        private readonly ISaml2SloRequestGenerator requestGenerator;
        private readonly IMessageStore<LogoutMessage> logoutMessageStore;
        private readonly IServiceProviderStore serviceProviderStore;
        private readonly IHttpContextAccessor contextAccessor;
        private readonly ILogger<ISamlSignOutUrlGenerationService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlSignOutUrlGenerationService"/> class.
        /// </summary>
        /// <param name="requestGenerator">The request generator.</param>
        /// <param name="logoutMessageStore">The logout message store.</param>
        /// <param name="serviceProviderStore">The service provider store.</param>
        /// <param name="contextAccessor">The context accessor.</param>
        /// <param name="logger">The logger.</param>
        public SamlSignOutUrlGenerationService(
            ISaml2SloRequestGenerator requestGenerator,
            IMessageStore<LogoutMessage> logoutMessageStore,
            IServiceProviderStore serviceProviderStore,
            IHttpContextAccessor contextAccessor,
            ILogger<ISamlSignOutUrlGenerationService> logger)
        {
            this.requestGenerator = requestGenerator ?? throw new ArgumentNullException(nameof(requestGenerator));
            this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
            this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public async Task<IList<SingleSignOutRequest>> GenerateSloUrls(string logoutId)
        {
            // A missing message, missing data or a null client list all produce an empty list
            // rather than an error.
            var logoutMessageDocument = await logoutMessageStore.ReadAsync(logoutId);
            var logoutMessage = logoutMessageDocument;
            if (logoutMessage?.Data?.ClientIds == null)
            {
                return new List<SingleSignOutRequest>();
            }

            var urls = new List<SingleSignOutRequest>();

            // ToList fixes the filtered ids before the awaits below. Duplicate ids are not
            // removed, so a repeated id gets one request per occurrence.
            foreach (var clientId in logoutMessage.Data.ClientIds.Where(x => x != logoutMessage.Data.ClientId).ToList())
            {
                // Client ids are looked up as SAML entity ids; an id with no matching service
                // provider is skipped without a log entry.
                var serviceProvider = await serviceProviderStore.FindServiceProviderByEntityIdAsync(clientId);

                if (serviceProvider != null)
                {
                    // Endpoints are ordered by Index, so each FirstOrDefault picks the
                    // lowest-indexed match. A default endpoint wins over any binding preference,
                    // and after that Redirect is preferred to POST. If the chosen default has some
                    // other binding, neither branch below runs and the client is skipped without a
                    // warning.
                    var endpoints = serviceProvider.SingleLogoutServices.OrderBy(x => x.Index).ToList();
                    var redirectEndpoint = endpoints.FirstOrDefault(x => x.IsDefault)
                                           ?? endpoints.FirstOrDefault(x => x.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
                                           ?? endpoints.FirstOrDefault(x => x.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");

                    if (redirectEndpoint == null)
                    {
                        logger.LogWarning("Cannot generate SLO request for client ID " + clientId + ". Unable to find SLO endpoint with Redirect or POST binding");
                    }
                    else if (redirectEndpoint.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
                    {
                        // The issuer comes from the current request's IdentityServer issuer URI,
                        // so this needs an active HttpContext. The logout's subject id identifies
                        // the user being logged out.
                        var resp = await this.requestGenerator.CreateRedirectBindingRequestAsync(new EntityId(this.contextAccessor.HttpContext.GetIdentityServerIssuerUri()), new Uri(redirectEndpoint.Location), logoutMessage.Data.SubjectId);

                        // Any trailing slash is removed from the location before '?' and the
                        // generated query string are appended. The endpoint's origin is stored
                        // alongside the URL.
                        urls.Add(new SingleSignOutRequest(
                            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
                            redirectEndpoint.Location.RemoveTrailingSlash() + "?" + resp.QueryString, redirectEndpoint.Location.GetOrigin()));
                    }
                    else if (redirectEndpoint.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
                    {
                        var postEndpointResponse = await this.requestGenerator.CreatePostBindingRequestAsync(new EntityId(this.contextAccessor.HttpContext.GetIdentityServerIssuerUri()), new Uri(redirectEndpoint.Location), logoutMessage.Data.SubjectId);

                        var doc = new HtmlDocument();
                        doc.LoadHtml(postEndpointResponse.FormPostHtml);
                        // Only the first form inside body is kept, and newlines are stripped below
                        // so the markup is stored as a single-line string.
                        var body = doc.DocumentNode.SelectNodes("//body//form").FirstOrDefault();

                        if (body != null)
                        {
                            urls.Add(new SingleSignOutRequest(
                                "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
                                body.OuterHtml.Replace(Environment.NewLine, ""), redirectEndpoint.Location.GetOrigin()));
                        }
                        else
                        {
                            logger.LogWarning("Unable to generate form post html for client ID " + clientId + ".");
                        }
                    }
                }
            }

            // Entries follow the order of the logout message's client ids.
            return urls;
        }
    }
}
