using Microsoft.Extensions.DependencyInjection;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Services;

/// <summary>
/// The service provider store that the plug-in registers last: it answers from every other
/// service provider store registered (in memory, database), looked up on each call, so stores
/// added after startup configuration are seen too.
/// </summary>
public class DynamicDuendeServiceProviderStore : IServiceProviderStore
{
    private readonly IServiceProvider services;

    public DynamicDuendeServiceProviderStore(IServiceProvider services)
    {
        this.services = services ?? throw new ArgumentNullException(nameof(services));
    }

    public async Task<IEnumerable<string>> GetAllEntityIds()
    {
        var entityIds = new List<string>();
        foreach (var store in GetStores())
        {
            entityIds.AddRange(await store.GetAllEntityIds());
        }

        return entityIds.Distinct().ToList();
    }

    public async Task<Cydetra.Saml.Models.ServiceProvider> FindServiceProviderByEntityId(string entityId)
    {
        // The first store that knows the entity id answers.
        foreach (var store in GetStores())
        {
            var serviceProvider = await store.FindServiceProviderByEntityId(entityId);
            if (serviceProvider != null)
            {
                return serviceProvider;
            }
        }

        return null;
    }

    private IEnumerable<IServiceProviderStore> GetStores() =>
        services.GetServices<IServiceProviderStore>().Where(x => x is not DynamicDuendeServiceProviderStore);
}
