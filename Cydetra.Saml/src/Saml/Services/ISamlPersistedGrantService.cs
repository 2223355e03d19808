using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// Keeps a validated SAML request while the user signs in, and the state of a logout in progress.
/// </summary>
public interface ISamlPersistedGrantService
{
    Task<string> StoreRequest(ValidatedSamlMessage request);

    /// <summary>The stored request with its client and service provider; null when unknown or expired.</summary>
    Task<ValidatedSamlMessage> GetRequest(string key);

    Task RemoveRequest(string key);

    /// <summary>Keeps a logout in progress under the id of the LogoutRequest sent for it.</summary>
    Task StoreSloData(string key, SamlIterativeSloData data);

    Task<SamlIterativeSloData> GetSloData(string key);
}
