/*
 * Checks that a SAML response's encrypted assertion can be handled under the service provider
 * options and records problems as typed errors on the validation context; nothing is decrypted
 * here. A missing encrypted element is accepted unless RequireEncryptedAssertions is set. A
 * missing certificate or private key ends the check with one error, while the element name and
 * namespace are checked separately, so both of those errors can be added.
 */
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class NewEncryptedAssertionValidator : ISamlMessageValidator
    {
        private readonly ISamlDecryptionService samlDecryptionService;

        public NewEncryptedAssertionValidator(ISamlDecryptionService samlDecryptionService)
        {
            this.samlDecryptionService = samlDecryptionService ?? throw new ArgumentNullException(nameof(samlDecryptionService));
        }

        public Task Validate(ISamlMessageValidationContext validationContext)
        {
            // A wrong options type or message type throws ArgumentException instead of adding an
            // error.
            if (validationContext.SamlOptions is not SamlSpOptions options)
            {
                throw new ArgumentException("SAML Options not of Type SamlSpOptions");
            }

            if (validationContext.SamlMessage is not SamlResponse samlResponse)
            {
                throw new ArgumentException("SAML Message is not SamlResponse");
            }

            // Without an encrypted element, the only possible error is
            // EncryptedAssertionsRequired, and all later checks are skipped.
            if (samlResponse.EncryptedAssertionXml == null)
            {
                if (options.RequireEncryptedAssertions)
                {
                    EncryptedAssertionsRequired error = new EncryptedAssertionsRequired(typeof(NewEncryptedAssertionValidator), validationContext.EntityId);
                    validationContext.AddError(error);
                }

                return Task.CompletedTask;
            }

            // A certificate must exist before its private key can be tested, so each of these two
            // checks returns right after adding its error.
            if (options.EncryptionCertificate == null)
            {
                EncryptedAssertionsMissingCertificate error = new EncryptedAssertionsMissingCertificate(typeof(NewEncryptedAssertionValidator), validationContext.EntityId);
                validationContext.AddError(error);

                return Task.CompletedTask;
            }

            if (!options.EncryptionCertificate.HasPrivateKey)
            {
                EncryptionCertificatePrivateKey error = new EncryptionCertificatePrivateKey(typeof(NewEncryptedAssertionValidator),
                                                                         validationContext.EntityId);
                validationContext.AddError(error);

                return Task.CompletedTask;
            }

            // Name and namespace are independent tests with no early return; an element with both
            // wrong adds two errors, each carrying the actual value.
            if (samlResponse.EncryptedAssertionXml.LocalName != "EncryptedAssertion")
            {
                EncryptedAssertionIncorrectName error = new EncryptedAssertionIncorrectName(typeof(NewEncryptedAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         samlResponse.EncryptedAssertionXml.LocalName);
                validationContext.AddError(error);
            }

            if (samlResponse.EncryptedAssertionXml.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
            {
                EncryptedAssertionIncorrectNamespace error = new EncryptedAssertionIncorrectNamespace(typeof(NewEncryptedAssertionValidator),
                                                                         validationContext.EntityId,
                                                                         samlResponse.EncryptedAssertionXml.NamespaceURI);
                validationContext.AddError(error);
            }

            // An already completed task is returned whether or not errors were added; the outcome
            // is read from the context.
            return Task.CompletedTask;
        }
    }
}
