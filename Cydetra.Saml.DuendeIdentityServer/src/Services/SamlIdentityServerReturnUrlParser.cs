using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
    /// <summary>
    /// Return URL parser that allows IdentityServer authorize interactions to reach the SAML SSO Interaction endpoint
    /// </summary>
    /// <seealso cref="SamlReturnUrlParser" />
    /// <seealso cref="IReturnUrlParser" />
    public class SamlIdentityServerReturnUrlParser : Cydetra.Saml.Services.SamlReturnUrlParser, IReturnUrlParser
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger<ISamlReturnUrlParser> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlIdentityServerReturnUrlParser"/> class.
        /// </summary>
        /// <param name="persistedGrantService">Service for storing the AuthN request as a persisted grant</param>
        /// <param name="nameValueCollectionConverter">Utility for converting Name Value Collections to Json</param>
        /// <param name="options">SAML 2.0 IdP options</param>
        /// <param name="logger">Logger instance</param>
        public SamlIdentityServerReturnUrlParser(
            ISamlPersistedGrantService persistedGrantService,
            ISamlNameValueCollectionConverter nameValueCollectionConverter,
            SamlIdpOptions options, ILogger<ISamlReturnUrlParser> logger)
            : base(persistedGrantService, nameValueCollectionConverter, options, logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Parses the specified return URL into an AuthorizationRequest.
        /// </summary>
        /// <param name="returnUrl">The return url.</param>
        /// <returns></returns>
        public async Task<Duende.IdentityServer.Models.AuthorizationRequest> ParseAsync(string returnUrl)
        {
            // Parsing and validation are done by the base SAML parser; this method only adapts the
            // result for IdentityServer.
            var validated = await ParseIntoValidatedRequest(returnUrl);

            if (validated != null)
            {
                logger.LogTrace("AuthorizationRequest being returned");

                // Only the client and the service provider's response location are set;
                // IdentityServer's login UI needs just these to show and return to the SAML
                // request.
                return new Duende.IdentityServer.Models.AuthorizationRequest()
                {
                    Client = validated.Client.ToClient<Duende.IdentityServer.Models.Client>(),
                    RedirectUri = validated.ResponseDestination.Location
                };
            }
            else
            {
                logger.LogTrace("No AuthorizationRequest being returned");

                // Null tells IdentityServer this URL is not a SAML return URL, so other parsers
                // can try it.
                return null;
            }
        }
    }
}
