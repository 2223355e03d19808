using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityServer;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Events;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.DuendeIdentityServer.Generators
{
    /// <summary>
    /// Default implementation of the generator, using IdentityServer interactions in an HTTP Redirect approach
    /// </summary>
    public class SamlSingleSignOnInteractionGenerator : SamlBaseSingleSignOnInteractionGenerator
    {
        /// <summary>
        /// Profile service
        /// </summary>
        private readonly IProfileService profileService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlSingleSignOnInteractionGenerator" /> class.
        /// </summary>
        /// <param name="accessor">The http context accessor.</param>
        /// <param name="samlOptions">The saml options.</param>
        /// <param name="profileService">Profile service.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// profileService
        /// </exception>
        public SamlSingleSignOnInteractionGenerator(
            IHttpContextAccessor accessor,
            SamlIdpOptions samlOptions,
            IProfileService profileService,
            ILogger<ISamlSingleSignOnInteractionGenerator> logger)
            : base(accessor, samlOptions, logger)
        {
            this.profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
        }

        /// <summary>
        /// Gets a value indicating whether the specified subject is active.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="client">The service provider client</param>
        /// <returns>
        ///   <c>true</c> if the specified subject is active; otherwise, <c>false</c>.
        /// </returns>
        protected async override Task<bool> IsActiveUser(
            ClaimsPrincipal subject,
            SamlClient client)
        {
            // The SAML client is turned back into an IdentityServer client so the profile
            // service's active check runs as it would for OIDC.
            var idsClient = client.ToClient<Duende.IdentityServer.Models.Client>();
            // The caller string lets profile services tell SAML sign-in checks apart.
            var isActiveCtx = new Duende.IdentityServer.Models.IsActiveContext(subject, idsClient, "SAML SSO Endpoint");

            // The profile service sets IsActive on the context; the call itself returns nothing.
            await profileService.IsActiveAsync(isActiveCtx);
            return isActiveCtx.IsActive;
        }
    }
}
