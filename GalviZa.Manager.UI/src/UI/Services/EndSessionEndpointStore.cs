using System;
using System.Net.Http;
using System.Threading;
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
    private Lazy<Task<string>> endSessionUrl;
    private readonly IHttpClientFactory clientFactory;

    private readonly ConfigurationOptions options;

    public EndSessionEndpointStore(IHttpClientFactory clientFactory, IOptions<ConfigurationOptions> options)
    {
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        this.options       = options?.Value ?? throw new ArgumentNullException(nameof(options));

        // Lazy runs LoadEndSessionUrl on first access only; a failed load is discarded by
        // GetEndSessionUrl, so the next call fetches the discovery document again.
        endSessionUrl = new (LoadEndSessionUrl);
    }

    public async Task<string> GetEndSessionUrl()
    {
        var current = endSessionUrl;
        try
        {
            var url = await current.Value;
            return url;
        }
        catch
        {
            // Null lets the caller fall back to a local sign-out for this call.
            Interlocked.CompareExchange(ref endSessionUrl, new (LoadEndSessionUrl), current);
            return null;
        }
    }

    private async Task<string> LoadEndSessionUrl()
    {
        var client = clientFactory.CreateClient();

        var discovery = await client.GetDiscoveryDocumentAsync(options.AuthorityUrl);
        if (discovery.IsError)
        {
            throw new InvalidOperationException(discovery.Error);
        }

        // Null when the authority advertises no end session endpoint.
        return discovery.EndSessionEndpoint;
    }
}

public interface IEndSessionEndpointStore
{
    Task<string> GetEndSessionUrl();
}
