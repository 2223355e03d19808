/*
 * Read and delete access to serialized keys, with no add or update.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface ISerializedKeyRepository
{
    Task<IdentityResult> Delete(string id);
    Task<IEnumerable<SerializedKey>> GetAll();
    Task<SerializedKey> GetById(string id);

}
