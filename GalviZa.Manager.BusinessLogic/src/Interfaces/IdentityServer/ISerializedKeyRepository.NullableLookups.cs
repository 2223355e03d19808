/*
 * Declares serialized key storage: list them all, look one up by id with a result that may be
 * null, or delete one by id, which reports an IdentityResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface ISerializedKeyRepository
{
    Task<IdentityResult> Delete(string id);

    Task<IEnumerable<SerializedKey>> GetAll();

    Task<SerializedKey?> GetById(string id);
}
