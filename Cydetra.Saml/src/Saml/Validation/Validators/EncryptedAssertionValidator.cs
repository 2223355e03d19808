/*
 * Wraps an inner validator and, once it succeeds, finds the response's EncryptedAssertion element,
 * checks that the service provider can decrypt it, and decrypts it into AssertionXml on the same
 * response. A response without an encrypted assertion passes through unchanged unless
 * RequireEncryptedAssertions is set.
 */
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class EncryptedAssertionValidator : ValidatorDecorator
    {

        private readonly SamlSpOptions options;
        private readonly ISamlDecryptionService decryptionService;

        public EncryptedAssertionValidator(ISamlDecryptionService decryptionService,
                                           SamlSpOptions options,
                                           IValidator validator) : base(validator)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
        }

        public async override Task<SamlValidationResult> Validate()
        {
            SamlValidationResult result = await base.Validate();

            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage message = result.ValidatedMessage;
            if (message.Message is not SamlResponse response)
            {
                throw new ValidatorException();
            }

            System.Xml.XmlElement? encryptedAssertionXml = response?.EncryptedAssertionXml;

            if (encryptedAssertionXml == null)
            {
                // When there is no encrypted element, the inner result is returned as it is,
                // unless encryption is required, in which case the response is rejected.
                return (!options.RequireEncryptedAssertions) ? result : Invalid(message,
                                                                                "Invalid SAML Response",
                                                                                "SAMLResponse does not contain any encrypted assertions.");
            }

            // Decryption needs a configured certificate that also carries a private key, and each
            // missing piece gets its own message.
            if (options.EncryptionCertificate == null)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "Received encrypted assertion, but service provider is not configured with encryption certificate");
            }

            if (!options.EncryptionCertificate.HasPrivateKey)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "Received encrypted assertion, but service provider is not configured with private key to decrypt");
            }

            // The element must be EncryptedAssertion in the SAML 2.0 assertion namespace; a wrong
            // name or namespace is rejected before any decryption.
            if (encryptedAssertionXml.LocalName != "EncryptedAssertion"
                || encryptedAssertionXml.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               "Encrypted assertion element has incorrect name or namespace");
            }

            try
            {
                // The decrypted element replaces AssertionXml, which is the property
                // AssertionValidator parses. Only SamlDecryptionException becomes an invalid
                // result, using its full ToString text; any other exception propagates to the
                // caller.
                response.AssertionXml = await this.decryptionService.DecryptXml(encryptedAssertionXml,
                                                                                options.EncryptionCertificate.GetRSAPrivateKey());
            }
            catch (SamlDecryptionException ex)
            {
                return Invalid(message,
                               "Invalid SAML Response",
                               ex.ToString());
            }

            // The response was changed in place; it is assigned back and wrapped in a new result.
            message.Message = response;

            return new SamlValidationResult(message);
        }
    }
}
