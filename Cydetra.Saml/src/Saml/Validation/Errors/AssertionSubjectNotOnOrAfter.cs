namespace Cydetra.Saml.Validation.Errors;

public class AssertionSubjectNotOnOrAfter : SamlMessageValidationError
{
    /// <summary>
    /// An exclusive bound, as with AssertionNotOnOrAfter; the time prints in O format.
    /// </summary>
    public AssertionSubjectNotOnOrAfter(Type validator, string serviceProviderEntityId, DateTimeOffset notOnOrAfter)
        : base(validator, serviceProviderEntityId, nameof(AssertionSubjectNotOnOrAfter), $"SAML assertion subject confirmation is not valid on or after {notOnOrAfter:O}.")
    {
    }
}
