namespace Cydetra.Saml.Models;

using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Represents a client application.
/// </summary>
public abstract class SamlClient
{
    /// <summary>
    /// Gets the unique identifier associated with the current client.
    /// </summary>
    public string? ClientId { get; protected set; }

    /// <summary>
    /// Gets the client name.
    /// </summary>
    public string? ClientName { get; protected set; }

    /// <summary>
    /// Gets the client protocol type.
    /// </summary>
    public string? ProtocolType { get; protected set; }

    /// <summary>
    /// Gets the raw serialized client.
    /// </summary>
    public string? RawClient { get; protected set; }

    /// <summary>
    /// Deserializes the raw client into the specified type.
    /// </summary>
    /// <typeparam name="T">The client type</typeparam>
    /// <returns>The Typed Client</returns>
    public virtual T ToClient<T>()
    {
        // Deserializes with default System.Text.Json options, so property names must match exactly
        // in case.
        return JsonSerializer.Deserialize<T>(RawClient);
    }

    /// <summary>
    /// Gets the list of scopes allowed to be returned for this client
    /// on a per client basis.  This allows clients to retrieve restricted
    /// claims by audience.
    /// </summary>
    public ICollection<string> AllowedScopes { get; protected set; } = new HashSet<string>();
}
