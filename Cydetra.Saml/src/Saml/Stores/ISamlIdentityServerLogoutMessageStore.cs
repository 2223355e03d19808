using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Keeps logout messages in the host's logout message store.
/// </summary>
public interface ISamlIdentityServerLogoutMessageStore
{
    /// <summary>Stores a logout of the user started by the client; gives the logout id.</summary>
    Task<SamlLogoutMessageStoreResult> Store(SamlClient client, ClaimsPrincipal user);

    /// <summary>Reads a logout message back; null when it is unknown.</summary>
    Task<SamlLogoutMessage> Get(string logoutId);
}

/// <summary>
/// The outcome of storing a logout message: its id, or the error.
/// </summary>
public class SamlLogoutMessageStoreResult
{
    public string LogoutId { get; private set; }

    public string ErrorCode { get; private set; }

    public string ErrorDescription { get; private set; }

    public bool IsError => !string.IsNullOrWhiteSpace(ErrorCode);

    public static SamlLogoutMessageStoreResult Success(string logoutId) => new() { LogoutId = logoutId };

    public static SamlLogoutMessageStoreResult Error(string error, string errorDescription) =>
        new() { ErrorCode = error, ErrorDescription = errorDescription };
}
