/*
 * Builds outgoing SAML 2.0 requests and packages them for the redirect or POST binding. A subclass
 * supplies the request object through CreateRequest. Each public method serializes that request to
 * XML and creates a fresh random relay state. It then passes both, along with the configured
 * signing certificate, to the binding service. The result contains the request object, the relay
 * state, and either the query string or the HTML form.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using IdentityModel;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services.Models;
using Cydetra.IdentityModel.Metadata;

namespace IdentityServer4.Saml.Generators
{
    /// <summary>
    /// Subclasses decide only what the request contains; binding, relay state and signing settings
    /// are fixed here.
    /// </summary>
    public abstract class BaseRequestGenerator : ISaml2RequestGenerator
    {
        private readonly ISamlBindingService bindingService;
        private readonly SamlSpOptions options;
        private readonly ILogger<ISaml2RequestGenerator> logger;

        /// <summary>
        /// Every dependency is mandatory; passing null throws immediately.
        /// </summary>
        protected BaseRequestGenerator(ISamlBindingService bindingService, SamlSpOptions options, ILogger<ISaml2RequestGenerator> logger)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<GeneratedRedirectMessage> CreateRedirectBindingRequestAsync(EntityId issuer, Uri destination)
        {
            logger.LogDebug("Creating SAML 2.0 redirect binding request");

            var innerRequest = CreateRequest(issuer, destination);
            // Eighteen random bytes are 144 bits, which base64url-encode to exactly 24 characters
            // with no padding. The value is returned with the message so the caller can keep it.
            var relayState = Base64UrlTextEncoder.Encode(CryptoRandom.CreateRandomKey(18));
            // The binding signature always uses RSA-SHA256; it is not taken from options.
            const string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

            var queryString = await bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
            {
                Message = innerRequest.ToXml(),
                MessageParameter = MessageParameter,
                RelayState = relayState,
                SignatureAlgorithm = signatureAlgorithm,
                SigningCertificate = options.SigningCertificate
            });

            return new GeneratedRedirectMessage
            {
                Message = innerRequest,
                RelayState = relayState,
                QueryString = queryString
            };
        }

        public async Task<GeneratedPostMessage> CreatePostBindingRequestAsync(EntityId issuer, Uri destination)
        {
            logger.LogDebug("Creating SAML 2.0 post binding request");

            // The form's Destination comes from the request that CreateRequest produced, not
            // directly from the destination argument.
            var innerRequest = CreateRequest(issuer, destination);
            var relayState = Base64UrlTextEncoder.Encode(CryptoRandom.CreateRandomKey(18));
            const string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

            var postForm = await bindingService.CreatePostBindingHtml(new PostBindingRequest
            {
                Message = innerRequest.ToXml(),
                MessageParameter = MessageParameter,
                RelayState = relayState,
                SignatureAlgorithm = signatureAlgorithm,
                SigningCertificate = options.SigningCertificate,
                Destination = innerRequest.Destination.ToString()
            });

            return new GeneratedPostMessage
            {
                Message = innerRequest,
                RelayState = relayState,
                FormPostHtml = postForm,
            };
        }

        /// <summary>
        /// Form field or query parameter that carries the request in both bindings.
        /// </summary>
        private const string MessageParameter = "SAMLRequest";

        /// <summary>
        /// Must return a request whose Destination is set, because the POST path calls ToString on
        /// it.
        /// </summary>
        protected abstract IdentityServer4.Saml.Models.Saml2Request CreateRequest(EntityId issuer, Uri destination);
    }
}
