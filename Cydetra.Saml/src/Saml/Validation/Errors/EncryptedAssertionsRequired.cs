namespace Cydetra.Saml.Validation.Errors;

public class EncryptedAssertionsRequired : SamlMessageValidationError
{
    /// <summary>
    /// Raised when the response holds only plain assertions.
    /// </summary>
    public EncryptedAssertionsRequired(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(EncryptedAssertionsRequired), "SAML response does not contain any encrypted assertions.")
    {
    }
}
