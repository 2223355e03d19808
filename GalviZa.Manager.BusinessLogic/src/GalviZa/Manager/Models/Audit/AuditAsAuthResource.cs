using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.Models.Audit;

/// <summary>
/// Exposes an audit entry to authorization checks under the fixed resource type "audit".
/// </summary>
public class AuditAsAuthResource(string identifier) : IAuthorizationResource
{    
    public string ResourceType => "audit";
    public string ResourceIdentifier { get; set; } = identifier;
}
