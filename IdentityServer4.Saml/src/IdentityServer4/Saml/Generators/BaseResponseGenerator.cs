/*
 * Produces SAML 2.0 responses for a validated incoming message and packages them for the redirect
 * or POST binding. Each public method validates its arguments and gets the response object from
 * the subclass through CreateResponse. It serializes the response to an XML element, then signs
 * and encrypts the assertion inside that element in place when the service provider asks for it.
 * Signing runs before encryption, so the signature ends up inside the encrypted assertion. The
 * relay state is echoed from the request. The signing certificate is fetched from
 * IKeyMaterialService on every use.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using IdentityModel;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Generators.Models;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Services;
using IdentityServer4.Saml.Validation.Models;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using System.Xml;

namespace IdentityServer4.Saml.Generators
{
    public abstract class BaseResponseGenerator : ISaml2ResponseGenerator
    {
        private readonly ISamlBindingService bindingService;
        private readonly ISamlSigningService signingService;
        private readonly ISamlEncryptionService encryptionService;
        private readonly IKeyMaterialService keys;
        private readonly ILogger<ISaml2ResponseGenerator> logger;
        private readonly SigningOptions signingOptions;

        private const string MessageParameter = "SAMLResponse";

        protected abstract Task<Saml2Response> CreateResponse(ValidatedSamlMessage request, string issuerUri);

        /// <summary>
        /// This constructor leaves the signing and encryption services and the signing options
        /// unset. Those fields are read only when the service provider requires signed or encrypted
        /// assertions.
        /// </summary>
        protected BaseResponseGenerator(ISamlBindingService bindingService, IKeyMaterialService keys, ILogger<ISaml2ResponseGenerator> logger)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.keys = keys ?? throw new ArgumentNullException(nameof(keys));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected BaseResponseGenerator(ISamlBindingService bindingService, ISamlSigningService signingService, ISamlEncryptionService encryptionService, IKeyMaterialService keys, ILogger<ISaml2ResponseGenerator> logger, SigningOptions signingOptions = null)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
            this.encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
            this.keys = keys ?? throw new ArgumentNullException(nameof(keys));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // A null SigningOptions is replaced by a default instance, so SignAssertions always
            // passes a non-null options object.
            this.signingOptions = signingOptions ?? new SigningOptions();
        }

        public async Task<GeneratedRedirectMessage> CreateRedirectBindingResponseAsync(ValidatedSamlMessage request, string issuerUri)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(issuerUri))
            {
                throw new ArgumentException(nameof(issuerUri));
            }

            logger.LogDebug("Creating SAML 2.0 redirect binding response");

            var response = await CreateResponse(request, issuerUri);
            // The relay state is copied from the incoming message rather than generated, and may
            // be null.
            var relayState = request.RelayState;

            const string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

            // SignAssertions and EncryptAssertions modify this element in place, and the modified
            // element is what goes to the binding service.
            var samlResponse = response.ToXml();

            // The order matters. Encrypting first would remove the plaintext Assertion, and
            // signing would then throw for lack of one.
            await SignAssertions(samlResponse, response.Type, request);
            await EncryptAssertions(samlResponse, response.Type, request);

            // The certificate is resolved again here and may be null when the signing key is not
            // an X509 key.
            var queryString = await bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
            {
                Message = samlResponse,
                MessageParameter = MessageParameter,
                RelayState = relayState,
                SignatureAlgorithm = signatureAlgorithm,
                SigningCertificate = await GetSigningCertificate()
            });

            // Message holds the response object model, not the signed or encrypted XML that was
            // actually sent.
            return new GeneratedRedirectMessage
            {
                Message = response,
                RelayState = relayState,
                QueryString = queryString
            };
        }

        public async Task<GeneratedPostMessage> CreatePostBindingResponseAsync(ValidatedSamlMessage request, string issuerUri)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(issuerUri))
            {
                throw new ArgumentException(nameof(issuerUri));
            }

            logger.LogDebug("Creating SAML 2.0 post binding response");

            var response = await CreateResponse(request, issuerUri);
            var relayState = request.RelayState;

            const string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

            var samlResponse = response.ToXml();

            await SignAssertions(samlResponse, response.Type, request);
            await EncryptAssertions(samlResponse, response.Type, request);

            // The form posts to the Destination that CreateResponse set on the response object.
            var postForm = await bindingService.CreatePostBindingHtml(new PostBindingRequest
            {
                Message = samlResponse,
                MessageParameter = MessageParameter,
                RelayState = relayState,
                Destination = response.Destination.ToString(),
                SignatureAlgorithm = signatureAlgorithm,
                SigningCertificate = await GetSigningCertificate()
            });

            return new GeneratedPostMessage
            {
                Message = response,
                RelayState = relayState,
                FormPostHtml = postForm,
            };
        }

        /// <summary>
        /// Acts only when the message type is exactly "Response" and the service provider opted in.
        /// All other message types pass through unchanged.
        /// </summary>
        private async Task SignAssertions(XmlElement samlResponse, string messageType, ValidatedSamlMessage request)
        {
            if (messageType == "Response" && request.ServiceProvider.SignAssertions)
            {
                var x509Cert = await GetSigningCertificate();

                // The indexer returns only the first direct child Assertion in the SAML assertion
                // namespace. If there is none, the method throws.
                var assertionElement = samlResponse["Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"] ?? throw new ArgumentException("Null assertion element");
                var assertionSignatureElement = await signingService.CreatePostBindingSignature(assertionElement, x509Cert, signingOptions);
                // Specifications require that this element be inserted after the corresponding Issuer element
                var insertBeforeElement = (XmlElement)assertionElement.SelectSingleNode("*[local-name(.) = 'Issuer' and namespace-uri(.) = 'urn:oasis:names:tc:SAML:2.0:assertion']");

                // Despite the variable's name, the signature is placed after the Issuer element.
                // When the assertion has no Issuer, the signature becomes its first child.
                if (insertBeforeElement != null)
                {
                    assertionElement.InsertAfter(assertionSignatureElement, insertBeforeElement);
                }
                else
                {
                    assertionElement.PrependChild(assertionSignatureElement);
                }
            }
        }

        /// <summary>
        /// Replaces the plaintext Assertion with an EncryptedAssertion wrapper that holds the
        /// output of the encryption service, keyed to the service provider's encryption
        /// certificate.
        /// </summary>
        private async Task EncryptAssertions(XmlElement samlResponse, string messageType, ValidatedSamlMessage request)
        {
            if (messageType == "Response" && request.ServiceProvider.EncryptAssertions)
            {
                var assertionElement = samlResponse["Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"] ?? throw new ArgumentException("Null assertion element");
                var encryptedAssertionElement = await encryptionService.CreateEncryptedAssertion(assertionElement, request.ServiceProvider.EncryptionCertificate);

                var doc = samlResponse.OwnerDocument;
                if (doc == null)
                {
                    throw new ArgumentNullException(nameof(samlResponse.OwnerDocument));
                }

                // These settings apply to the whole owning document, not only to this element.
                doc.PreserveWhitespace = true;
                // Disable external entities in XML.
                // https://www.owasp.org/index.php/XML_External_Entity_(XXE)_Prevention_Cheat_Sheet
                doc.XmlResolver = null;

                // Creates the wrapper with the saml2 prefix in the SAML assertion namespace.
                var envelope = doc.CreateElement("saml2", "EncryptedAssertion", "urn:oasis:names:tc:SAML:2.0:assertion");
                // Deep-imports the encrypted element, because the encryption service's result may
                // belong to a different XmlDocument.
                var assertion = doc.ImportNode(encryptedAssertionElement, true);

                // ReplaceChild works here because the indexer found the assertion as a direct
                // child of samlResponse.
                samlResponse.ReplaceChild(envelope, assertionElement);

                // Finds the wrapper that was just inserted and appends the imported encrypted
                // content to it.
                samlResponse["EncryptedAssertion", "urn:oasis:names:tc:SAML:2.0:assertion"]?.AppendChild(assertion);
            }
        }

        /// <summary>
        /// Returns null when no signing credentials exist or when their key is not an
        /// X509SecurityKey.
        /// </summary>
        private async Task<X509Certificate2> GetSigningCertificate()
        {
            var key = await keys.GetSigningCredentialsAsync();
            return (key?.Key as X509SecurityKey)?.Certificate;
        }
    }
}
