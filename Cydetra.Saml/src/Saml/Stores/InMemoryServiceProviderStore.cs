using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

public class InMemoryServiceProviderStore : IServiceProviderStore
{
    private readonly IEnumerable<ServiceProvider> serviceProviders;

    public InMemoryServiceProviderStore(IEnumerable<ServiceProvider> serviceProviders)
    {
        this.serviceProviders = serviceProviders ?? throw new ArgumentNullException(nameof(serviceProviders));
    }

    /// <summary>
    /// ToList takes a snapshot, so the ids are fixed when the call is made.
    /// </summary>
    public Task<IEnumerable<string>> GetAllEntityIds() => Task.FromResult<IEnumerable<string>>(serviceProviders.Select(x => x.EntityId).ToList());

    /// <summary>
    /// The match is exact and case-sensitive, and with duplicate entity ids the first one wins.
    /// </summary>
    public Task<ServiceProvider> FindServiceProviderByEntityId(string entityId) => Task.FromResult(serviceProviders.FirstOrDefault(x => x.EntityId == entityId));
}
