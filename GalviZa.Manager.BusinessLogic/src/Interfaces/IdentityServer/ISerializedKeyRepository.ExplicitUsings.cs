/*
 * Read and delete access to stored serialized keys by id; no add or update is offered.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface ISerializedKeyRepository
{
    Task<IdentityResult> Delete(string id);
    Task<IEnumerable<SerializedKey>> GetAll();
    Task<SerializedKey> GetById(string id);
}
