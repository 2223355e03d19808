namespace Cydetra.Saml.Validation.Errors;

public class AssertionInResponseToInvalid : SamlMessageValidationError
{
    /// <summary>
    /// The received value is quoted as is, so a null shows as empty quotes.
    /// </summary>
    public AssertionInResponseToInvalid(Type validator, string serviceProviderEntityId, string inResponseTo)
        : base(validator, serviceProviderEntityId, nameof(AssertionInResponseToInvalid), $"SAML assertion contained incorrect InResponseTo value '{inResponseTo}'.")
    {
    }
}
