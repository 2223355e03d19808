using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Entities.Configuration;

/// <summary>
/// The console's access policy: the claims that grant access (stored as the "policy" setting), and
/// the version that each change stamps.
/// </summary>
public class AccessPolicyDefinition : IAuthorizationResource
{
    public string Version { get; set; }

    public List<PolicyClaim> PolicyClaims { get; set; } = new();

    public string ResourceType => "accessPolicy";

    public string ResourceIdentifier => Version;
}
