/*
 * Declares asynchronous access to serialized signing keys: listing them all, fetching one by key
 * id, and deleting a key with an Identity result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    public interface ISigningKeyService
    {
        Task<IList<SerializedKey>> Get();

        Task<SerializedKey> GetById(string keyId);

        Task<IdentityResult> Delete(SerializedKey key);
    }
}
