namespace Cydetra.Saml.Validation.Errors;

public class EncryptedAssertionIncorrectName : SamlMessageValidationError
{
    /// <summary>
    /// Pairs with the namespace error; the element has to match on both name and namespace.
    /// </summary>
    public EncryptedAssertionIncorrectName(Type validator, string serviceProviderEntityId, string name)
        : base(validator, serviceProviderEntityId, nameof(EncryptedAssertionIncorrectName), $"Encrypted assertion element has incorrect name '{name}'.")
    {
    }
}
