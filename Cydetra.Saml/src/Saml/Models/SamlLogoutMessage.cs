namespace Cydetra.Saml.Models;

/// <summary>
/// A logout in progress: who started it, for which subject, and the service providers to sign out of.
/// </summary>
public class SamlLogoutMessage
{
    public string RequestingServiceProviderId { get; set; }

    public IEnumerable<string> ServiceProviderIds { get; set; }

    public string SubjectId { get; set; }
}
