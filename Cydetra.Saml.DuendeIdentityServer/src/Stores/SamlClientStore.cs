using System;
using System.Threading.Tasks;
using Cydetra.Saml.DuendeIdentityServer.Models;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
    /// <summary>
    /// Class for obtaining a SAML Client
    /// </summary>
    public class SamlClientStore : ISamlClientStore
    {
        /// <summary>
        /// Client store
        /// </summary>
        private readonly Duende.IdentityServer.Stores.IClientStore clientStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlClientStore" /> class.
        /// </summary>
        /// <param name="clientStore">The client store.</param>
        /// <exception cref="System.ArgumentNullException">
        /// clientStore
        /// </exception>
        public SamlClientStore(Duende.IdentityServer.Stores.IClientStore clientStore)
        {
            // Client lookups are delegated to the IdentityServer client store, so SAML service
            // providers are configured as ordinary IdentityServer clients.
            this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
        }

        /// <summary>
        /// Gets client entity by id.
        /// </summary>
        /// <param name="clientId">The entityId</param>
        /// <returns>
        /// The corresponding Client
        /// </returns>
        /// <exception cref="ArgumentNullException">clientId</exception>
        public async Task<Cydetra.Saml.Models.SamlClient> FindClientById(string clientId)
        {
            // Blank ids are rejected with ArgumentNullException before any store lookup, unlike an
            // unknown id, which yields null.
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            var client = await clientStore.FindClientByIdAsync(clientId);

            // An unknown client gives null rather than an exception; a found one is wrapped so
            // SAML code sees the IdentityServer client through the SamlClient model.
            return client == null ? null : new IdentityServerSamlClient(client);
        }
    }
}
