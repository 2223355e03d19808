/*
 * Wraps a ValidatedSamlMessage in an IdentityServer validation result: the one-argument
 * constructor marks success, and the other marks failure and records the error code and an
 * optional description.
 */
using IdentityServer4.Validation;

namespace IdentityServer4.Saml.Validation.Models
{
    public class SamlValidationResult : ValidationResult
    {
        public SamlValidationResult(ValidatedSamlMessage message)
        {
            ValidatedMessage = message;
            IsError = false;
        }
        public SamlValidationResult(ValidatedSamlMessage message, string error, string errorDescription = null)
        {
            ValidatedMessage = message;
            IsError = true;
            Error = error;
            ErrorDescription = errorDescription;
        }
        
        public ValidatedSamlMessage ValidatedMessage { get; }
    }
}
