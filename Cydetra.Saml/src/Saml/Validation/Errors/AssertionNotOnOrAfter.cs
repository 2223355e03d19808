namespace Cydetra.Saml.Validation.Errors;

public class AssertionNotOnOrAfter : SamlMessageValidationError
{
    /// <summary>
    /// The bound is exclusive: a message at exactly this instant already fails.
    /// </summary>
    public AssertionNotOnOrAfter(Type validator, string serviceProviderEntityId, DateTimeOffset notOnOrAfter)
        : base(validator, serviceProviderEntityId, nameof(AssertionNotOnOrAfter), $"SAML assertion is not valid on or after {notOnOrAfter:O}.")
    {
    }
}
