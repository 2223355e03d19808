/*
 * Represents a stored key record whose Id defaults to a new GUID string. ToDto copies only the
 * metadata, so Data and the DataProtected flag never reach the DTO. For authorization checks the
 * record reports the resource type signingKey and uses its Id as the identifier.
 */
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class SerializedKey : IAuthorizationResource
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public int Version { get; set; }

    public DateTime Created { get; set; }

    public string Algorithm { get; set; }

    public bool IsX509Certificate { get; set; }

    public bool DataProtected { get; set; }

    public string Data { get; set; }

    public virtual SerializedKeyDto ToDto() => new()
    {
        Id = Id,
        Version = Version,
        Created = Created,
        Algorithm = Algorithm,
        IsX509Certificate = IsX509Certificate
    };

    // IAuthorizationResource -----------------------------------
    public string ResourceType => "signingKey";
    public string ResourceIdentifier => Id;
}
