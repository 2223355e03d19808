namespace Cydetra.Saml.Validation.Errors;

public class AssertionSubjectNotBefore : SamlMessageValidationError
{
    /// <summary>
    /// Covers the subject confirmation window, which is kept apart from the assertion's own
    /// validity bounds.
    /// </summary>
    public AssertionSubjectNotBefore(Type validator, string serviceProviderEntityId, DateTimeOffset notBefore)
        : base(validator, serviceProviderEntityId, nameof(AssertionSubjectNotBefore), $"SAML assertion subject confirmation is not valid before {notBefore:O}.")
    {
    }
}
