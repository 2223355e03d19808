/*
 * Checks that a SAML response was issued by the one configured identity provider and records that
 * provider on the message. It relies on message.Message already being a Saml2Response and throws
 * otherwise.
 */
using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class IdentityProviderValidator : ValidatorDecorator
    {
        private readonly IdentityProvider identityProvider;

        public IdentityProviderValidator(
            IdentityProvider identityProvider,
            IValidator validator)
            : base(validator)
        {
            this.identityProvider = identityProvider ?? throw new ArgumentNullException(nameof(identityProvider));
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;
            var response = message.Message as Saml2Response;
            if (response == null)
            {
                throw new ValidatorException();
            }

            // Issuer id and configured EntityId must match exactly, as an ordinal, case-sensitive
            // string comparison.
            if (response.Issuer.Id != identityProvider.EntityId)
            {
                return Invalid(message, "Invalid SAML Request", "Invalid SAMLResponse issuer");
            }

            // Set only after a match, so later steps can read which provider sent the response.
            message.IdentityProvider = identityProvider;

            return new SamlValidationResult(message);
        }
    }
}
