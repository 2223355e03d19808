/*
 * Decides whether a SAML single sign-on request can go on or must first show the login page. An
 * unauthenticated subject goes straight to login. An authenticated subject is passed to the
 * profile service's IsActiveAsync, and an inactive user is also sent to login. Only an
 * authenticated, active user gets a plain response, meaning no interaction is needed.
 */
using IdentityServer4.Extensions;
using IdentityServer4.Models;
using IdentityServer4.ResponseHandling;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using IdentityServer4.Services;

using Microsoft.Extensions.Logging;

using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators
{
    public class Saml2SingleSignOnInteractionGenerator : ISaml2SingleSignOnInteractionGenerator
    {
        private readonly ILogger<Saml2SingleSignOnInteractionGenerator> logger;
        private readonly IProfileService profileService;
        
        public Saml2SingleSignOnInteractionGenerator(IProfileService profileService, ILogger<Saml2SingleSignOnInteractionGenerator> logger)
        {
            this.profileService = profileService ?? throw new System.ArgumentNullException(nameof(profileService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<InteractionResponse> ProcessInteractionAsync(ValidatedSamlMessage request)
        {
            logger.LogTrace(nameof(ProcessInteractionAsync));

            bool isActive;
            if (request.Subject.IsAuthenticated())
            {
                // The check is reported with the authorize-endpoint caller, so profile services
                // treat it like an OAuth or OpenID Connect authorize request.
                var isActiveCtx = new IsActiveContext(request.Subject, request.Client, IdentityServerConstants.ProfileIsActiveCallers.AuthorizeEndpoint);
                await profileService.IsActiveAsync(isActiveCtx);
                // The profile service decides by setting IsActive on the context, and whatever
                // value it leaves there is used.
                isActive = isActiveCtx.IsActive;
            }
            else
            {
                logger.LogInformation("Showing login: User is not authenticated");
                return new InteractionResponse
                {
                    IsLogin = true,
                };
            }
            
            if (!isActive)
            {
                logger.LogInformation("Showing login: User is not active");
                return new InteractionResponse
                {
                    IsLogin = true
                };
            }
            
            // Returned without IsLogin set, which lets the caller go on to build the SSO response.
            return new InteractionResponse();
        }
    }
}
