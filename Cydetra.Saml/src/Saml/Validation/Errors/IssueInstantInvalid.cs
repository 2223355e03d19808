namespace Cydetra.Saml.Validation.Errors;

public class IssueInstantInvalid : SamlMessageValidationError
{
    /// <summary>
    /// Takes the raw text, since it did not parse as a date.
    /// </summary>
    public IssueInstantInvalid(Type validator, string serviceProviderEntityId, string issueInstant)
        : base(validator, serviceProviderEntityId, nameof(IssueInstantInvalid), $"SAML message IssueInstant '{issueInstant}' is not a valid date and time.")
    {
    }
}
