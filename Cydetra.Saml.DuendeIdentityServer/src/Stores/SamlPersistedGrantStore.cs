using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
    /// <summary>
    /// SAML Persisted Grant Store
    /// </summary>
    public class SamlPersistedGrantStore : SamlBasePersistedGrantStore
    {
        /// <summary>
        /// Persisted grant service
        /// </summary>
        private readonly IPersistedGrantStore persistedGrantStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlPersistedGrantStore" /> class.
        /// </summary>
        /// <param name="persistedGrantStore">Persisted grant service</param>
        public SamlPersistedGrantStore(IPersistedGrantStore persistedGrantStore)
        {
            // SAML grants are kept in the IdentityServer persisted grant store, sharing its
            // lifetime and cleanup.
            this.persistedGrantStore = persistedGrantStore ?? throw new ArgumentNullException(nameof(persistedGrantStore));
        }

        /// <summary>
        /// Gets the specified grant identified by the given key
        /// </summary>
        /// <param name="key">The grant key</param>
        /// <returns>
        /// The specified grant, null if not found
        /// </returns>
        public override async Task<Cydetra.Saml.Models.SamlPersistedGrant> Get(string key)
        {
            // A missing key leaves value null, which is passed on as null data to Deserialize.
            var value = await persistedGrantStore.GetAsync(key);

            return Deserialize(value?.Data);
        }

        /// <summary>
        /// Stores the specified grant
        /// </summary>
        /// <param name="grant">The grant</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">grant</exception>
        public override async Task Store(Cydetra.Saml.Models.SamlPersistedGrant grant)
        {
            if (grant == null)
            {
                throw new ArgumentNullException(nameof(grant));
            }

            // EntityId is stored as ClientId, so the grant shows as belonging to that service
            // provider in IdentityServer's grant store.
            var persisted = new PersistedGrant
            {
                Key = grant.Key,
                Type = grant.Type,
                ClientId = grant.EntityId,
                CreationTime = grant.CreationTime,
                Expiration = grant.Expiration,
                Data = Serialize(grant)
            };

            await persistedGrantStore.StoreAsync(persisted);
        }

        /// <summary>
        /// Removes the specified grant
        /// </summary>
        /// <param name="key">The grant key</param>
        public override async Task Remove(string key)
        {
            // Removal is delegated as is, with no check that the key exists.
            await persistedGrantStore.RemoveAsync(key);
        }
    }
}
