/*
 * Maps SAML session tracking onto the IdentityServer user session. It reads the signed-in user and
 * records visited service providers in the session's client list. It then reports which listed
 * clients are known SAML service providers.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityServer.Services;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    public class SamlUserSessionService : ISamlUserSessionService
    {
        private readonly IUserSession userSessionService;
        private readonly IServiceProviderStore serviceProviderStore;

        public SamlUserSessionService(IUserSession userSessionService, IServiceProviderStore serviceProviderStore)
        {
            this.userSessionService = userSessionService
                        ?? throw new ArgumentNullException(nameof(userSessionService));
            this.serviceProviderStore = serviceProviderStore
                        ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        }
        public Task<ClaimsPrincipal> GetUser()
        {
            return userSessionService.GetUserAsync();
        }

        public async Task AddServiceProvider(string serviceProviderId)
        {
            // Service provider ids share the session's client id list with every other client,
            // which is why GetServiceProviders must filter it.
            await userSessionService.AddClientIdAsync(serviceProviderId);
        }

        public async Task<System.Collections.Generic.IEnumerable<string>> GetServiceProviders()
        {
            var clients = await userSessionService.GetClientListAsync();
            var spEntityIds = await serviceProviderStore.GetAllEntityIds();
            // Keeps only session client ids that are also known entity ids, without duplicates;
            // e.g. clients {a, b, a} and entity ids {a, c} give {a}.
            return clients.Intersect(spEntityIds);
        }
    }
}
