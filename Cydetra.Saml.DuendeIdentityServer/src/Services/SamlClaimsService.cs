using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    /// <summary>
    /// SAML Claims Service
    /// </summary>
    public class SamlClaimsService : SamlBaseClaimsService
    {
        /// <summary>
        /// Profile service
        /// </summary>
        private readonly Duende.IdentityServer.Services.IProfileService profileService;

        /// <summary>
        /// Resource store
        /// </summary>
        private readonly IResourceStore resourceStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlClaimsService"/> class.
        /// </summary>
        /// <param name="profileService">Profile service</param>
        /// <param name="resourceStore">Resource store</param>
        /// <param name="logger">Logger instance</param>
        public SamlClaimsService(Duende.IdentityServer.Services.IProfileService profileService, IResourceStore resourceStore, ILogger<ISamlClaimsService> logger)
            : base(logger)
        {
            this.profileService = profileService ?? throw new System.ArgumentNullException(nameof(profileService));
            this.resourceStore = resourceStore ?? throw new System.ArgumentNullException(nameof(resourceStore));
        }

        /// <summary>
        /// Gets IS identity issued claims.
        /// </summary>
        /// <param name="subject">The claim principal</param>
        /// <param name="client">The SAML client</param>
        /// <returns>
        /// Enumeration of IdentityServer IssuedClaims.
        /// </returns>
        protected override async Task<IList<Claim>> GetIssuedClaims(
            ClaimsPrincipal subject,
            Cydetra.Saml.Models.SamlClient client)
        {
            // The claims requested are the user claims of every enabled identity resource in the
            // client's allowed scopes.
            var identityResources = await resourceStore.FindEnabledIdentityResourcesByScopeAsync(client.AllowedScopes);

            var ctx = new ProfileDataRequestContext()
            {
                Subject = subject,
                RequestedClaimTypes = identityResources?.SelectMany(resource => resource.UserClaims).ToList(),
                Client = client.ToClient<Duende.IdentityServer.Models.Client>(),
                Caller = "SAML2P"
            };

            // The profile service fills IssuedClaims on the context; nothing else is returned from
            // it.
            await profileService.GetProfileDataAsync(ctx);

            return ctx.IssuedClaims;
        }
    }
}
