/*
 * Looks up the authority's end-session endpoint from its discovery document once and keeps the
 * resulting task, so later calls reuse it; a failed load is replaced so that a later call retries.
 */
using System;
using GalviZa.Manager.UI.Services;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Services
{
    public class EndSessionEndpointStore : IEndSessionEndpointStore
    {
        private Lazy<Task<string>> endSessionUrl;
        private readonly IHttpClientFactory clientFactory;
        private readonly IAdminUIConfiguration configuration;

        public EndSessionEndpointStore(IHttpClientFactory clientFactory, IAdminUIConfiguration configuration)
        {
            this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // Lazy's default mode lets only one thread start the load, and concurrent callers
            // await the same task.
            this.endSessionUrl = new Lazy<Task<string>>(this.LoadEndSessionUrl);
        }

        public async Task<string> GetEndSessionUrl()
        {
            // A faulted load is discarded, so a later call starts discovery again; this call gets
            // null, which the caller answers with a local sign-out.
            var current = this.endSessionUrl;
            try
            {
                return await current.Value;
            }
            catch
            {
                // Swaps only if the field still holds the Lazy that failed, so several callers
                // failing at once install a single replacement rather than overwriting a newer
                // attempt.
                Interlocked.CompareExchange(ref this.endSessionUrl, new Lazy<Task<string>>(this.LoadEndSessionUrl), current);
                return null;
            }
        }

        private async Task<string> LoadEndSessionUrl()
        {
            var client = clientFactory.CreateClient();
            var disco = await client.GetDiscoveryDocumentAsync(this.configuration.AuthorityUrl);
            // Throwing turns a discovery error into a faulted task, which is what makes
            // GetEndSessionUrl reset the cache.
            if (disco.IsError)
            {
                throw new InvalidOperationException(disco.Error);
            }

            return disco.EndSessionEndpoint;
        }
    }
}
