using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using Microsoft.Extensions.Options;

namespace GalviZa.Manager.UI.Services;

/// <summary>
/// Caches the authority's end session endpoint, fetching the discovery document at most once per
/// store instance.
/// </summary>
public class EndSessionEndpointStore : IEndSessionEndpointStore
{
    private readonly Lazy<Task<string>> endSessionUrl;
    private readonly IHttpClientFactory clientFactory;

    private readonly ConfigurationOptions options;

    public EndSessionEndpointStore(IHttpClientFactory clientFactory, IOptions<ConfigurationOptions> options)
    {
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        this.options       = options?.Value ?? throw new ArgumentNullException(nameof(options));

        // Lazy runs LoadEndSessionUrl on first access only; a failed or null result is cached too,
        // since nothing resets it.
        endSessionUrl = new (LoadEndSessionUrl);
    }

    public async Task<string> GetEndSessionUrl()
    {
        var url = await endSessionUrl.Value;
        return url;
    }

    private async Task<string> LoadEndSessionUrl()
    {
        var client = clientFactory.CreateClient();

        var discovery = await client.GetDiscoveryDocumentAsync(options.AuthorityUrl);

        // Null when discovery fails or the authority advertises no end session endpoint.
        return discovery.EndSessionEndpoint;
    }
}

public interface IEndSessionEndpointStore
{
    Task<string> GetEndSessionUrl();
}
