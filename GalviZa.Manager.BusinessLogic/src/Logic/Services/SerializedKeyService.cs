/*
 * Reads and deletes stored serialized keys, and each call opens its own unit of work and disposes
 * it on return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class SerializedKeyService : ISerializedKeyService
{
    private readonly IUnitOfWorkFactory factory;

    public SerializedKeyService(IUnitOfWorkFactory factory)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    public async Task<IList<SerializedKey>> Get()
    {
        using var uow = factory.Create();
        var list = await uow.SerializedKeyRepository.GetAll();
        // ToList copies the results while the unit of work is still open, before the using
        // declaration disposes it.
        return list.ToList();
    }

    public async Task<SerializedKey?> GetById(string? keyId)
    {
        // Whitespace-only ids throw the same exception as null.
        if (string.IsNullOrWhiteSpace(keyId))
            throw new ArgumentNullException(nameof(keyId), "Value cannot be null or whitespace.");
        
        using var uow = factory.Create();
        return await uow.SerializedKeyRepository.GetById(keyId);
    }

    public async Task<IdentityResult> Delete(SerializedKey? key)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));

        using var uow = factory.Create();
        var existing = await uow.SerializedKeyRepository.GetById(key.Id);
        // Deleting a key that no longer exists returns Success without committing, so repeated
        // deletes are harmless. When the key is found, the commit's result becomes the return
        // value.
        if (existing != null)
        {
            await uow.SerializedKeyRepository.Delete(existing.Id);
            return await uow.Commit();
        }

        return IdentityResult.Success;
    }
}
