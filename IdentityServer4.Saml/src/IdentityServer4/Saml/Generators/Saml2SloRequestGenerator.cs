/*
 * Builds signed SAML 2.0 LogoutRequest messages for either the HTTP-Redirect or the HTTP-POST
 * binding. Both public methods build the request the same way in CreateRequest and make a fresh
 * random relay state. They load signing credentials from the store, require an X.509 key, and pass
 * the request XML, certificate and RSA-SHA256 algorithm URI to the binding service. The encoded
 * result is wrapped in a generated message that can later write itself to the response.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services.Models;
using IdentityServer4.Stores;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace IdentityServer4.Saml.Generators
{
    public class Saml2SloRequestGenerator : ISaml2SloRequestGenerator
    {
        private readonly ISamlBindingService bindingService;
        private readonly IDateTimeService dateTimeService;
        private readonly ISigningCredentialStore keys;
        private readonly ILogger<ISaml2SingleSignOnRequestGenerator> logger;

        /// <summary>
        /// All four dependencies are required; a null one throws ArgumentNullException at
        /// construction, not at first use.
        /// </summary>
        public Saml2SloRequestGenerator(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            ISigningCredentialStore keys,
            ILogger<ISaml2SingleSignOnRequestGenerator> logger
        )
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.keys = keys ?? throw new ArgumentNullException(nameof(keys));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        /// <summary>
        /// Returns the request together with a signed query string for the redirect binding; the
        /// caller sends it through SetResponse.
        /// </summary>
        public async Task<GeneratedRedirectMessage> CreateRedirectBindingRequestAsync(EntityId issuer, Uri destination, string subject)
        {
            logger.LogDebug("Creating SAML 2.0 redirect binding request");

            var saml2Request = CreateRequest(issuer, destination, subject);

            // 18 random bytes give 144 bits, which base64url-encodes to exactly 24 characters with
            // no padding. A new value is made on every call.
            var relayState = Base64UrlTextEncoder.Encode(IdentityModel.CryptoRandom.CreateRandomKey(18));
            var signatureAlgorithm = SignedXml.XmlDsigRSASHA256Url;

            // Credentials are fetched on each call, not cached, so a key rotated in the store is
            // used at once.
            var credentials = await this.keys
                .GetSigningCredentialsAsync();

            // Null credentials and a key that is not X.509 both end up here, because the binding
            // service needs a certificate.
            if (!(credentials?.Key is X509SecurityKey securityKey))
            {
                throw new NullReferenceException("Signing keys missing");
            }

            // The binding service gets the request's XML under the SAMLRequest parameter name,
            // together with the relay state, algorithm and certificate it needs for signing.
            var saml2RequestAsString = await this.bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
            {
                Message = saml2Request.ToXml(),
                MessageParameter = "SAMLRequest",
                RelayState = relayState,
                SignatureAlgorithm = signatureAlgorithm,
                SigningCertificate = securityKey.Certificate

            });

            return new GeneratedRedirectMessage
            {
                Message = saml2Request,
                RelayState = relayState,
                QueryString = saml2RequestAsString
            };
        }
        
        /// <summary>
        /// Same steps as the redirect variant, but the binding service returns an HTML form page
        /// and also needs the request destination.
        /// </summary>
        public async Task<GeneratedPostMessage> CreatePostBindingRequestAsync(EntityId issuer, Uri destination, string subject)
        {
            logger.LogDebug("Creating SAML 2.0 post binding request");

            var saml2Request = CreateRequest(issuer, destination, subject);

            var relayState = Base64UrlTextEncoder.Encode(IdentityModel.CryptoRandom.CreateRandomKey(18));
            var signatureAlgorithm = SignedXml.XmlDsigRSASHA256Url;

            var credentials = await this.keys
                .GetSigningCredentialsAsync();

            if (!(credentials?.Key is X509SecurityKey securityKey))
            {
                throw new NullReferenceException("Signing keys missing");
            }

            var saml2RequestAsString = await this.bindingService.CreatePostBindingHtml(new PostBindingRequest
            {
                Message = saml2Request.ToXml(),
                MessageParameter = "SAMLRequest",
                RelayState = relayState,
                SignatureAlgorithm = signatureAlgorithm,
                SigningCertificate = securityKey.Certificate,
                Destination = saml2Request.Destination.ToString()
            });

            return new GeneratedPostMessage
            {
                Message = saml2Request,
                RelayState = relayState,
                FormPostHtml = saml2RequestAsString
            };
        }

        /// <summary>
        /// Both timestamps come from one clock reading, so the validity window is exactly two
        /// minutes, e.g. IssueInstant 08:15:30Z gives NotOnOrAfter 08:17:30Z. The NameId is built
        /// from the subject string alone, with no format.
        /// </summary>
        private Saml2Request CreateRequest(EntityId issuer, Uri destination, string subject)
        {
            var now = this.dateTimeService.GetCurrentUtcDateTime();

            return new Saml2Request
            {
                Type = "LogoutRequest",
                Destination = destination,
                Issuer = issuer,
                NameId = new Saml2NameIdentifier(subject),
                IssueInstant = now.ToSaml2DateTimeString(),
                NotOnOrAfter = now.AddMinutes(2).ToSaml2DateTimeString(),
                Reason = "urn:oasis:names:tc:SAML:2.0:logout:user"
            };
        }
    }
}
