namespace Cydetra.Saml.Validation.Errors;

public class AssertionNotBefore : SamlMessageValidationError
{
    /// <summary>
    /// The O format prints the full time together with its offset.
    /// </summary>
    public AssertionNotBefore(Type validator, string serviceProviderEntityId, DateTimeOffset notBefore)
        : base(validator, serviceProviderEntityId, nameof(AssertionNotBefore), $"SAML assertion is not valid before {notBefore:O}.")
    {
    }
}
