namespace Cydetra.Saml.Stores;

/// <summary>
/// The service providers an identity provider knows.
/// </summary>
public interface IServiceProviderStore
{
    Task<IEnumerable<string>> GetAllEntityIds();
}
