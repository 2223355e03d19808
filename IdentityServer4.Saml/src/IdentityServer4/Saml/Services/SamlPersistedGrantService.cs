/*
 * Saves a validated SAML request in the persisted grant store under a random key, and later
 * rebuilds a partial ValidatedSamlMessage from that key. StoreRequest serializes a
 * SamlPersistedGrant snapshot to JSON with a thirty-minute expiry and returns the key. GetRequest
 * reads the grant back and restores the request id, relay state, binding type, raw parameters, raw
 * URL and response destination. It also sets EntityId from the grant's client id. Client,
 * ServiceProvider and Subject are not set on the rebuilt message.
 */
using IdentityServer4.Models;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services.Models;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Stores;
using IdentityModel;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens.Saml2;
using Newtonsoft.Json;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// Implementation of ISamlPersisted grant service for storing SAML request data.
    /// </summary>
    /// <seealso cref="IdentityServer4.Saml.Services.Interfaces.ISamlPersistedGrantService" />
    public class SamlPersistedGrantService : ISamlPersistedGrantService
    {
        private readonly IPersistedGrantStore store;
        public SamlPersistedGrantService(IPersistedGrantStore store)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
        }
        /// <summary>
        /// Gets a SAML request for the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public async Task<ValidatedSamlMessage> GetRequest(string key)
        {
            var grant = await store.GetAsync(key);
            // When the store returns no grant for the key, the caller receives null instead of an
            // exception.
            if (grant == null) return null;

            var data = JsonConvert.DeserializeObject<SamlPersistedGrant>(grant.Data);
            // The stored parameters are copied into a NameValueCollection so that Raw has the same
            // shape it had on the original message.
            var nvc = new NameValueCollection();
            foreach (var item in data.Parameters)
            {
                nvc.Add(item.Key, item.Value);
            }

            var result = new ValidatedSamlMessage()
            {
                Message = new Saml2Request
                {
                    Id = new Saml2Id(data.RequestId)
                },
                RelayState = data.RelayState,
                BindingType = data.BindingType,
                Raw = nvc,
                RawUrl = data.RawUrl,
                EntityId = grant.ClientId,
                ResponseDestination = data.ResponseDestination
            };

            return result;
        }

        /// <summary>
        /// Stores the SAML request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public async Task<string> StoreRequest(ValidatedSamlMessage request)
        {
            var samlGrant = new SamlPersistedGrant(request);
            // The key comes from 25 cryptographically random bytes, which encode to 34 Base64Url
            // characters. ClientId holds the service provider's entity id, which GetRequest hands
            // back as EntityId.
            var persistedGrant = new PersistedGrant()
            {
                Key = CryptoRandom.CreateUniqueId(25, CryptoRandom.OutputFormat.Base64Url),
                Type = "SAMLRequest",
                ClientId = request.ServiceProvider.EntityId,
                CreationTime = DateTime.UtcNow,
                Expiration = DateTime.UtcNow.AddMinutes(30),
                Data = JsonConvert.SerializeObject(samlGrant)
            };

            await store.StoreAsync(persistedGrant);

            // This key is the value GetRequest later takes to load the request again.
            return persistedGrant.Key;
        }
    }
}
