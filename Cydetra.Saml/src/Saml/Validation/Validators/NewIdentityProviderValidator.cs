/*
 * Adds an InvalidIdentityProvider error, recording both values, to the validation context when the
 * message's Issuer Id differs from the configured identity provider's EntityId; otherwise it adds
 * nothing and returns a completed task.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Validation.Errors;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class NewIdentityProviderValidator : ISamlMessageValidator
    {

        public NewIdentityProviderValidator()
        {
        }

        public Task Validate(ISamlMessageValidationContext validationContext)
        {
            if (validationContext.SamlMessage.Issuer.Id != validationContext.IdentityProvider.EntityId)
            {
                InvalidIdentityProvider error = new InvalidIdentityProvider(typeof(NewIdentityProviderValidator), validationContext.EntityId, validationContext.IdentityProvider.EntityId, validationContext.SamlMessage.Issuer.Id);
                validationContext.AddError(error);
            }

            return Task.CompletedTask;
        }

    }
}
