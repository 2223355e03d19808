using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer4.Extensions;
using IdentityServer4.Models;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Stores.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Services;
using IdentityServer4.Stores;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// Default implementation of <see cref="ISamlInteractionService" />.
    /// Provides helper APIs for interaction-related operations (such as SSO for Idp initiated flows)
    /// </summary>
    public class DefaultSamlInteractionService : ISamlInteractionService
    {
        private readonly IHttpContextAccessor contextAccessor;
        private readonly ISamlPersistedGrantService persistedGrantService;
        private readonly IServiceProviderStore serviceProviderStore;
        private readonly ISaml2SingleSignOnResponseGenerator responseGenerator;
        private readonly IUserSession userSession;
        private readonly IClientStore clientStore;
        private readonly SamlIdpOptions options;
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSamlInteractionService" /> class.
        /// </summary>
        /// <param name="contextAccessor">The context accessor.</param>
        /// <param name="persistedGrantService">The persisted grant service.</param>
        /// <param name="serviceProviderStore">The service provider store.</param>
        /// <param name="responseGenerator">The response generator.</param>
        /// <param name="userSession"></param>
        /// <param name="clientStore"></param>
        /// <param name="options"></param>
        public DefaultSamlInteractionService(IHttpContextAccessor contextAccessor, ISamlPersistedGrantService persistedGrantService, IServiceProviderStore serviceProviderStore, ISaml2SingleSignOnResponseGenerator responseGenerator, IUserSession userSession, IClientStore clientStore, SamlIdpOptions options)
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
            this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
            this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
            this.responseGenerator = responseGenerator ?? throw new ArgumentNullException(nameof(responseGenerator));
            this.userSession = userSession ?? throw new ArgumentNullException(nameof(userSession));
            this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Gets the context data associated with the SAML request id.
        /// </summary>
        /// <param name="requestId">The request id.</param>
        /// <returns></returns>
        public async Task<ValidatedSamlMessage> GetRequestContext(string requestId)
        {
            var request = await persistedGrantService.GetRequest(requestId);
            return request;
        }

        /// <summary>
        /// Gets the current SAML logout context
        /// </summary>
        /// <param name="requestId">The logout id.</param>
        /// <returns>
        /// A Task that contains the logout context
        /// </returns>
        public Task<ValidatedSamlMessage> GetLogoutContextAsync(string requestId)
        {
            return persistedGrantService.GetRequest(requestId);
        }

        /// <summary>
        /// Gets the 'post logout' redirect URL for the current client.
        /// </summary>
        /// <param name="requestId">The request id.</param>
        /// <returns></returns>
        public Task<string> GetLogoutCompletionUrl(string requestId)
        {
            if (requestId == null) throw new ArgumentNullException(nameof(requestId));
            return Task.FromResult((contextAccessor.HttpContext.GetIdentityServerBasePath().EnsureTrailingSlash() + options.SamlEndpoint.EnsureTrailingSlash() + "slo/complete").AddQueryString(options.UserInteraction.RequestIdParameter, requestId));
        }
        /// <summary>
        /// Gets the signout iframe URL to notify sustream service providers of single signout.
        /// </summary>
        /// <param name="logoutId">The logout id.</param>
        /// <param name="request">The logout request message.</param>
        /// <returns></returns>
        public async Task<string> GetSamlSignOutFrameUrl(string logoutId, LogoutRequest request)
        {
            // A null logout id means no sign-out frame is needed, so null comes back instead of an
            // error.
            if (logoutId == null) return null;
            if (request == null) throw new ArgumentNullException(nameof(request));

            var clients = request.ClientIds.ToList();

            // The frame is needed only when at least one client in the logout is a known service
            // provider. The first match returns, so the URL carries the logout id alone and never
            // a provider.
            foreach (var serviceProviderEntityId in clients)
            {
                var sp = await serviceProviderStore.FindServiceProviderByEntityIdAsync(serviceProviderEntityId);
                if (sp != null)
                {
                    return (contextAccessor.HttpContext.GetIdentityServerBasePath().EnsureTrailingSlash() + options.SamlEndpoint.EnsureTrailingSlash() + "slo/callback").AddQueryString("logoutId", logoutId);
                }
            }
            // Null here means none of the logged-out clients are SAML service providers.
            return null;
        }

        /// <summary>
        /// Return a list of ServiceProviders that support IdpInitiated Sso
        /// </summary>
        /// <returns>A List of ServiceProviders that support IdpInitiated Sso</returns>
        public async Task<IEnumerable<ServiceProvider>> GetIdpInitiatedSsoCompatibleServiceProviders()
        {
            // Materialised so that callers get a snapshot rather than a deferred query over the
            // store.
            return (await serviceProviderStore.GetIdpInitiatedCompatibleSsoServiceProviders()).ToList();
        }

        /// <summary>
        /// Creates a generated message containing a SAML Response to a IdpInitiated Sso request
        /// </summary>
        /// <param name="serviceProviderId">The unique Id of the service provider that will receive the response</param>
        /// <returns>A GeneratedMessage representing the SAML 2.0 Response</returns>
        public async Task<GeneratedMessage> CreateIdpInitiatedSsoResponse(string serviceProviderId)
        {
            if (string.IsNullOrWhiteSpace(serviceProviderId)) throw new ArgumentNullException(nameof(serviceProviderId));

            // Sign-in started from the provider side needs an existing user session, because no
            // request comes from the service provider.
            ClaimsPrincipal subject = await userSession.GetUserAsync();
            if (subject == null)
            {
                throw new SingleSignOnResponseGenerationException("Initiate Idp SSO  failed. No User SessionExists");
            }

            var client = await clientStore.FindClientByIdAsync(serviceProviderId);
            if (client == null)
            {
                throw new SingleSignOnResponseGenerationException($"Initiate Idp SSO for serviceProviderId {serviceProviderId} failed. No matching Client found");
            }

            // The client id is used as the entity id, so the client and the service provider must
            // be set up under the same identifier.
            var serviceProvider = await serviceProviderStore.FindServiceProviderByEntityIdAsync(client.ClientId);
            if (serviceProvider == null)
            {
                throw new ServiceProviderNotFoundException($"Initiate Idp SSO for serviceProviderId {serviceProviderId} failed. No matching Service Provider found");
            }

            if (serviceProvider.AllowIdpInitiatedSso == false)
            {
                throw new SamlNotSupportedException($"ServiceProvider {serviceProvider.EntityId} does not support Idp initiated Sso, set the AllowIdpInitiatedSso flag on ServiceProvider to enable this functionality");
            }

            // The endpoint marked default is preferred, with the first listed endpoint as
            // fallback. Providers with no endpoints are rejected just below.
            var assertionConsumerService = serviceProvider.AssertionConsumerServices.FirstOrDefault(x => x.IsDefault) ?? serviceProvider.AssertionConsumerServices.FirstOrDefault();
            if (assertionConsumerService == null)
            {
                throw new AssertionConsumerServiceNotFound($"Initiate Idp SSO for failed. No acs endpoint found for service provider {serviceProvider.EntityId}");
            }

            var issuer = contextAccessor.HttpContext.GetIdentityServerIssuerUri();
            ValidatedSamlMessage samlMessage = new ValidatedSamlMessage
            {
                EntityId = serviceProvider.EntityId,
                Client = client,
                ServiceProvider = serviceProvider,
                ResponseDestination = assertionConsumerService,
                Message = new Saml2Request
                {
                    Id = null //implies an IdpInitiated Sso Request
                },
                Subject = subject
            };
            GeneratedMessage response = null;
            switch (assertionConsumerService.Binding)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                    response = await responseGenerator.CreatePostBindingResponseAsync(samlMessage, issuer);
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                    response = await responseGenerator.CreateRedirectBindingResponseAsync(samlMessage, issuer);
                    break;
                // Artifact binding is named on its own but is still rejected, just like any
                // unknown binding.
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                    throw new SamlNotSupportedException($"Binding type not supported {assertionConsumerService.Binding}");
                default:
                    throw new SamlNotSupportedException($"Binding type not supported {assertionConsumerService.Binding}");
            }
            return response;
        }

        /// <summary>
        /// Executes the IdpSso response by sending the SAMLResponse to the service provider using the requested SAML 2.0 protocol binding
        /// </summary>
        /// <param name="context">The current HttpContext used to issue a redirect to the service provider</param>
        /// <param name="response">A GeneratedMessage returned from the <see cref="CreateIdpInitiatedSsoResponse(string)" /> call</param>
        /// <returns></returns>
        public async Task ExecuteIdpInitiatedSso(HttpContext context, GeneratedMessage response)
        {
            // The response is sent to the destination recorded in the generated message, not to a
            // value recomputed here.
            await response.SetResponse(context, response.Message.Destination.OriginalString);
        }
    }
}
