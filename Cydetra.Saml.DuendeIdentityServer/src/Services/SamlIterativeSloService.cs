using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    /// <summary>
    /// Service for handling SAML Single Logout (SLO) based off OIDC logout iframe implementation
    /// </summary>
    public class SamlIterativeSloService : SamlBaseIterativeSloService
    {
        /// <summary>
        /// Used to find each service provider's protocol type during SLO.
        /// </summary>
        private readonly Duende.IdentityServer.Stores.IClientStore clientStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlIterativeSloService" /> class.
        /// </summary>
        /// <param name="clientStore">Client store</param>
        /// <param name="pathConfiguration">Path Configuration options</param>
        /// <param name="endpointService">Endpoint service</param>
        /// <param name="requestGenerator">Generator for building Single Logout Request Saml messages</param>
        /// <param name="persistedGrantService">Persisted Grant Service</param>
        /// <param name="logoutMessageStore">Store for logout messages</param>
        /// <param name="serviceProviderStore">SAML ServiceProvider store.</param>
        /// <param name="logger">System.Logging ILogger</param>
        public SamlIterativeSloService(
            Duende.IdentityServer.Stores.IClientStore clientStore,
            ISamlPathConfiguration pathConfiguration, ISamlEndpointService endpointService,
            ISamlSloRequestGenerator requestGenerator,
            ISamlPersistedGrantService persistedGrantService, ISamlIdentityServerLogoutMessageStore logoutMessageStore,
            IServiceProviderStore serviceProviderStore, ILogger<ISamlIterativeSloService> logger)
            : base(pathConfiguration, endpointService, requestGenerator, persistedGrantService, logoutMessageStore, serviceProviderStore, logger)
        {
            // Unlike the other dependencies, this is not null-checked, so a missing store fails
            // only when logout runs.
            this.clientStore = clientStore;
        }

        /// <summary>
        /// Narrows the logout list to SAML clients, so SAML logout requests are only sent to
        /// service providers that speak SAML.
        /// </summary>
        public override async Task RemoveNonSamlServiceProviders(SamlIterativeSloData request)
        {
            if(request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var samlSpClientIds = new List<string>();

            // Each id is looked up one at a time; ServiceProviderIds is assumed non-null.
            foreach(var clientId in request.ServiceProviderIds)
            {
                var client = await clientStore.FindClientByIdAsync(clientId);

                // Clients that are not found are dropped together with non-SAML clients.
                if (client?.ProtocolType == "saml2p")
                {
                    samlSpClientIds.Add(clientId);
                }
            }

            // The list is replaced, keeping the original order of the remaining ids.
            request.ServiceProviderIds = samlSpClientIds;
        }
    }
}
