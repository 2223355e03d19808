namespace Cydetra.Saml.Validation.Errors;

public class AssertionNotSigned : SamlMessageValidationError
{
    /// <summary>
    /// Concerns the assertion's own signature, not the response's.
    /// </summary>
    public AssertionNotSigned(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(AssertionNotSigned), "SAML assertion is not signed.")
    {
    }
}
