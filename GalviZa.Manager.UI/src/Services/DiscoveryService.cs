/*
 * Fetches an identity server's discovery document through one HttpClient, which is made when the
 * service is built and reused by every call on that instance.
 */
using System;
using GalviZa.Manager.UI.Services;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace GalviZa.Manager.Services
{
    public class DiscoveryService : IDiscoveryService
    {
        private readonly IHttpClientFactory clientFactory;
        private readonly HttpClient client;


        public DiscoveryService(IHttpClientFactory clientFactory)
        {
            this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            this.client = clientFactory.CreateClient();
        }

        /// <summary>
        /// Passes the request on unchanged and hands back the response as it is, so callers must
        /// check IsError themselves.
        /// </summary>
        public async Task<DiscoveryDocumentResponse> GetDiscoveryDocument(DiscoveryDocumentRequest request)
        {
            DiscoveryDocumentResponse disco = await this.client.GetDiscoveryDocumentAsync(request);
            return disco;
        }
    }
}
