using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

/// <summary>
/// Reads, lists and deletes stored signing keys; each call opens its own unit of work and disposes
/// it before returning.
/// </summary>
public class SerializedKeyService : ISerializedKeyService
{
    private readonly IUnitOfWorkFactory factory;

    public SerializedKeyService(IUnitOfWorkFactory factory)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    /// <summary>
    /// Gets a list of all currently stored serialized keys
    /// </summary>
    /// <returns>A list of serialized keys</returns>
    public async Task<IList<SerializedKey>> Get()
    {
        using (IUnitOfWork uow = factory.Create())
        {
            var keys = await uow.SerializedKeyRepository.GetAll();

            // Materialises the results while the unit of work is still open, so callers never
            // enumerate after disposal.
            return keys.ToList();
        }
    }

    /// <summary>
    /// Gets a serialized key by Id
    /// </summary>
    /// <exception cref="ArgumentNullException">keyId parameter is null</exception>
    /// <param name="keyId">Key Id</param>
    /// <returns>The matched key result, or null if no match found</returns>
    public async Task<SerializedKey> GetById(string keyId)
    {
        if (string.IsNullOrWhiteSpace(keyId))
        {
            // Whitespace-only ids are rejected here too, though the exception type names only
            // null.
            throw new ArgumentNullException(nameof(keyId), "Value cannot be null or whitespace.");
        }

        using (IUnitOfWork uow = factory.Create())
        {
            return await uow.SerializedKeyRepository.GetById(keyId);
        }
    }

    /// <summary>
    /// Deletes a serialized key
    /// </summary>
    /// <exception cref="ArgumentNullException">key parameter is null</exception>
    /// <param name="key">Serialized key to delete</param>
    /// <returns>A task with a result value to indicate success or failure</returns>
    public async Task<IdentityResult> Delete(SerializedKey key)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        using (IUnitOfWork uow = factory.Create())
        {
            // Looks the key up by id rather than trusting the passed object, so a stale or
            // hand-built key with a matching id still works.
            var keyToDelete = await uow.SerializedKeyRepository.GetById(key.Id);

            if (keyToDelete != null)
            {
                await uow.SerializedKeyRepository.Delete(keyToDelete.Id);
                return await uow.Commit();
            }
        }

        // A key that no longer exists counts as success, which makes repeated deletes harmless.
        return IdentityResult.Success;
    }
}
