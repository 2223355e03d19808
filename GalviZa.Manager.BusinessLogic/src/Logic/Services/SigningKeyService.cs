using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// Signing Key service class
    /// </summary>
    public class SigningKeyService : ISigningKeyService
    {
        private readonly IIdentityServerUnitOfWorkFactory factory;

        /// <summary>
        /// Initializes an instance of the <see cref="SigningKeyService"/> class.
        /// </summary>
        /// <param name="factory">The IdentityServer unit of work factory.</param>
        public SigningKeyService(IIdentityServerUnitOfWorkFactory factory)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Gets all the signing keys from the underlying data store.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation which contains a list of SerializedKey objects.</returns>
        public async Task<IList<SerializedKey>> Get()
        {
            // Each call opens its own unit of work and disposes it before returning, so no context
            // outlives a single operation.
            using var uow = factory.Create();
            var result = await uow.SigningKeyRepository.GetAll();

            // The mapping runs before the unit of work is disposed, so the repository result is
            // materialised while its context is still open.
            return result.Select(x => x.ToService())
                .ToList();
        }

        /// <summary>
        /// Gets a <see cref="SerializedKey"/> by id.
        /// </summary>
        /// <param name="keyId">The id of the signing key.</param>
        /// <returns>The signing key, or null if it does not exist.</returns>
        public async Task<SerializedKey> GetById(string keyId)
        {
            // Empty or whitespace ids are rejected up front rather than looked up, so they never
            // reach the repository.
            if (string.IsNullOrWhiteSpace(keyId)) throw new ArgumentNullException(nameof(keyId), @"Value cannot be null or whitespace.");

            using var uow = factory.Create();
            var result = await uow.SigningKeyRepository.GetByKey(keyId);

            // A missing key maps to null rather than throwing, matching the documented contract.
            return result?.ToService();
        }

        /// <summary>
        /// Deletes a signing key within the underlying data store.
        /// </summary>
        /// <param name="key">The signing key instance.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation which contains an IdentityResult object.</returns>
        public async Task<IdentityResult> Delete(SerializedKey key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            
            using var uow = factory.Create();
            // The stored entity is looked up by id instead of using the passed instance, so only
            // the id of the argument matters.
            var entity = await uow.SigningKeyRepository.GetByKey(key.Id);
            if (entity != null)
            {
                // Nothing is persisted until Commit runs; an exception before that leaves the key
                // in place.
                await uow.SigningKeyRepository.Delete(entity);
                return await uow.Commit();
            }
            
            // Deleting a key that is already gone still reports success, so repeated deletes
            // behave the same.
            return IdentityResult.Success;
        }
    }
}
