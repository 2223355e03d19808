/*
 * Base for a chain of validators in which each wraps the next. Validate delegates to the wrapped
 * validator by default. Subclasses call it first and add their own check to its result. Invalid
 * builds a failed result carrying the message.
 */
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal abstract class ValidatorDecorator : IValidator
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

        //Helper for inheritance so invalid messages are easier to produce.
        internal static SamlValidationResult Invalid(
            ValidatedSamlMessage request,
            string error,
            string? errorDescription = null,
            string? debugDetails = null
        )
        {
            return new SamlValidationResult(request, error, errorDescription, debugDetails);
        }
    }
}
