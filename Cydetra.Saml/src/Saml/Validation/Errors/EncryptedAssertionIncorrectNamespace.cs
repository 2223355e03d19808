namespace Cydetra.Saml.Validation.Errors;

public class EncryptedAssertionIncorrectNamespace : SamlMessageValidationError
{
    /// <summary>
    /// An empty or null namespace shows as empty quotes.
    /// </summary>
    public EncryptedAssertionIncorrectNamespace(Type validator, string serviceProviderEntityId, string elementNamespace)
        : base(validator, serviceProviderEntityId, nameof(EncryptedAssertionIncorrectNamespace), $"Encrypted assertion element has incorrect namespace '{elementNamespace}'.")
    {
    }
}
