using System;
using GalviZa.Manager.UI.Services;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Services
{
    /// <summary>
    /// Looks up the authority's sign-out address once and keeps it for the store's lifetime.
    /// </summary>
    public class EndSessionEndpointStore : IEndSessionEndpointStore
    {
        private readonly Lazy<Task<string>> endSessionUrl;
        private readonly IHttpClientFactory clientFactory;
        private readonly IAdminUIConfiguration configuration;

        public EndSessionEndpointStore(IHttpClientFactory clientFactory, IAdminUIConfiguration configuration)
        {
            this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // The lazy task starts discovery on the first call only. Concurrent first callers
            // share one load.
            this.endSessionUrl = new Lazy<Task<string>>(this.LoadEndSessionUrl);
        }

        public async Task<string> GetEndSessionUrl()
        {
            // A faulted load stays cached, so every later call rethrows the same failure.
            return await this.endSessionUrl.Value;
        }

        private async Task<string> LoadEndSessionUrl()
        {
            var client = clientFactory.CreateClient();
            var disco = await client.GetDiscoveryDocumentAsync(this.configuration.AuthorityUrl);
            return disco.EndSessionEndpoint;
        }
    }
}
