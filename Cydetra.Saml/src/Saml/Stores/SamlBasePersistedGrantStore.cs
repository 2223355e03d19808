using System.Text.Json;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Keeps SAML requests while the user signs in.
/// </summary>
public interface ISamlPersistedGrantStore
{
    Task<SamlPersistedGrant> Get(string key);

    Task Store(SamlPersistedGrant grant);

    Task Remove(string key);
}

/// <summary>
/// Base of a grant store over the host's own grant store: the grant travels as one JSON document.
/// </summary>
public abstract class SamlBasePersistedGrantStore : ISamlPersistedGrantStore
{
    public abstract Task<SamlPersistedGrant> Get(string key);

    public abstract Task Store(SamlPersistedGrant grant);

    public abstract Task Remove(string key);

    protected virtual string Serialize(SamlPersistedGrant grant) => JsonSerializer.Serialize(grant);

    /// <summary>Null or blank data (a grant not found) gives null.</summary>
    protected virtual SamlPersistedGrant Deserialize(string data) =>
        string.IsNullOrWhiteSpace(data) ? null : JsonSerializer.Deserialize<SamlPersistedGrant>(data);
}
