namespace Cydetra.Saml.Validation.Errors;

public class InvalidIdentityProvider : SamlMessageValidationError
{
    /// <summary>
    /// Note the order: the expected issuer comes before the received one here.
    /// </summary>
    public InvalidIdentityProvider(Type validator, string serviceProviderEntityId, string expectedIssuer, string issuer)
        : base(validator, serviceProviderEntityId, nameof(InvalidIdentityProvider), $"SAML message issuer '{issuer}' is not the identity provider '{expectedIssuer}'.")
    {
    }
}
