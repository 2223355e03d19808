namespace Cydetra.AspNetCore.Authentication.Saml2p;

public interface ISamlRelayStateValidator
{
    /// <summary>
    /// True when the relay state of an IdP-initiated response is one of the allowed values.
    /// </summary>
    Task<bool> Validate(string relayState, ICollection<string> allowedRelayStates);
}
