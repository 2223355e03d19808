/*
 * Fetches an OpenID Connect discovery document through IdentityModel, behind an interface so
 * callers depend only on IDiscoveryService. One HttpClient is created from the factory when the
 * service is built and reused for every request it sends.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace GalviZa.Manager.UI.Services;

public class DiscoveryService : IDiscoveryService
{
    private readonly IHttpClientFactory clientFactory;
    private readonly System.Net.Http.HttpClient client;

    public DiscoveryService(IHttpClientFactory clientFactory)
    {
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        client = this.clientFactory.CreateClient();
    }

    public async Task<DiscoveryDocumentResponse> GetDiscoveryDocument(DiscoveryDocumentRequest request)
    {
        var discovery = await client.GetDiscoveryDocumentAsync(request);
        return discovery;
    }
}

public interface IDiscoveryService
{
    Task<DiscoveryDocumentResponse> GetDiscoveryDocument(DiscoveryDocumentRequest request);
}
