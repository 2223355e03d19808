using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

/// <summary>
/// The identity server's signing keys: listed, found and deleted.
/// </summary>
public interface ISerializedKeyService
{
    Task<IList<SerializedKey>> Get();
    Task<SerializedKey> GetById(string keyId);
    Task<IdentityResult> Delete(SerializedKey key);
}
