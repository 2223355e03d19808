using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Models;

/// <summary>
/// A SAML request kept while the user signs in, with the grant's key, type and lifetime.
/// </summary>
public class SamlPersistedGrant
{
    public SamlPersistedGrant()
    {
    }

    public SamlPersistedGrant(ValidatedSamlMessage request)
    {
        // Null propagation lets a request without a parsed message still be stored, with a null
        // RequestId.
        RequestId = request.Message?.Id?.Value;
        RelayState = request.RelayState;
        BindingType = request.BindingType;
        // The registered service provider's entity ID wins over the one taken from the request.
        EntityId = request.ServiceProvider?.EntityId ?? request.EntityId;
        // Null keys are dropped, since a dictionary can't hold them. Repeated keys arrive as one
        // comma-joined value. With no raw parameters the map is empty, not null.
        Parameters = request.Raw?.AllKeys.Where(x => x != null).ToDictionary(x => x, x => request.Raw[x]) ?? new Dictionary<string, string>();
        RawUrl = request.RawUrl;
        ResponseDestination = request.ResponseDestination;
    }

    public string Key { get; set; }

    public string Type { get; set; }

    public string EntityId { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime? Expiration { get; set; }

    public string RequestId { get; set; }

    public string RelayState { get; set; }

    public string BindingType { get; set; }

    public Dictionary<string, string> Parameters { get; set; }

    public string RawUrl { get; set; }

    public Service ResponseDestination { get; set; }
}
