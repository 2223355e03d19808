using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Finds the host's client that stands for a service provider.
/// </summary>
public interface ISamlClientStore
{
    Task<SamlClient> FindClientById(string clientId);
}

/// <summary>
/// Keeps an error for the host's error page; gives the id the page reads it back by.
/// </summary>
public interface ISamlErrorMessageStore
{
    Task<string> Store(SamlErrorMessage errorMessage);
}
