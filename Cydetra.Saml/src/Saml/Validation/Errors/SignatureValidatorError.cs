namespace Cydetra.Saml.Validation.Errors;

/// <summary>
/// A failed signature check.
/// </summary>
public class SignatureValidatorError : SamlMessageValidationError
{
    /// <summary>
    /// Base class for signature errors, so they can be told apart by type.
    /// </summary>
    public SignatureValidatorError(Type validator, string serviceProviderEntityId, string error, string errorDescription)
        : base(validator, serviceProviderEntityId, error, errorDescription)
    {
    }
}
