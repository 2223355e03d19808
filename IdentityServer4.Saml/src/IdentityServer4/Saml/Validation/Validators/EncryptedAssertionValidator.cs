/*
 * Decrypts an encrypted assertion in a SAML response so later steps can read it as plain assertion
 * XML. After the earlier result succeeds, it requires message.Message to be a Saml2Response and
 * passes responses without an encrypted assertion through unchanged. Otherwise it requires a
 * configured certificate with a private key before calling the decryption service and storing the
 * output in AssertionXml.
 */
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class EncryptedAssertionValidator : ValidatorDecorator
    {
        private readonly Configuration.SamlSpOptions options;

        private readonly ISamlDecryptionService decryptionService;

        public EncryptedAssertionValidator(
            ISamlDecryptionService decryptionService,
            Configuration.SamlSpOptions options,
            IValidator validator)
            : base(validator)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;
            // Any message other than a response means the chain was built wrongly, so this throws
            // rather than reporting an invalid message.
            if (!(message.Message is Saml2Response response))
            {
                throw new ValidatorException();
            }

            // Responses without an encrypted assertion are returned as they came, leaving
            // AssertionXml as parsed.
            if (response.EncryptedAssertionXml == null)
            {
                return result;
            }

            if (options.EncryptionCertificate == null)
            {
                return Invalid(message, "Invalid SAML Response", "Received encrypted assertion, but service provider is not configured with encryption certificate");
            }

            if (!options.EncryptionCertificate.HasPrivateKey)
            {
                return Invalid(message, "Invalid SAML Response", "Received encrypted assertion, but service provider is not configured with private key to decrypt");
            }

            try
            {
                // Only SamlEncryptedAssertionException is turned into an invalid result; any other
                // exception from the service propagates to the caller.
                response.AssertionXml = await decryptionService.DecryptAssertion(response.EncryptedAssertionXml, options.EncryptionCertificate);
            }
            catch (SamlEncryptedAssertionException exception)
            {
                return Invalid(message, "Invalid SAML Response", exception.Message);
            }

            message.Message = response;

            return new SamlValidationResult(message);
        }
    }
}
