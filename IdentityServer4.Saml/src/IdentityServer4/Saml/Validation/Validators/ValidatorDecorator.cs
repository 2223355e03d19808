/*
 * Base for the validation chain: each subclass wraps an inner IValidator, the default Validate
 * simply forwards to it, and Invalid builds the error result that a failed step returns with the
 * message attached.
 */
using System.Threading.Tasks;
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Validation.Validators
{
    abstract class ValidatorDecorator : IValidator
    {
        private readonly IValidator validator;

        public ValidatorDecorator(IValidator validator)
        {
            this.validator = validator;
        }

        public virtual Task<SamlValidationResult> Validate()
        {
            return validator.Validate();
        }

        internal static SamlValidationResult Invalid(ValidatedSamlMessage request, string error, string errorDescription = null)
        {
            return new SamlValidationResult(request, error, errorDescription);
        }
    }
}
