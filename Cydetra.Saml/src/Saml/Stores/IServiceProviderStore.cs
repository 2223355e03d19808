using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// The service providers an identity provider knows.
/// </summary>
public interface IServiceProviderStore
{
    Task<IEnumerable<string>> GetAllEntityIds();

    /// <summary>The service provider with this entity id; null when there is none.</summary>
    Task<ServiceProvider> FindServiceProviderByEntityId(string entityId);
}
