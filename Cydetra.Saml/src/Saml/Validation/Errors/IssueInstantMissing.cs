namespace Cydetra.Saml.Validation.Errors;

public class IssueInstantMissing : SamlMessageValidationError
{
    /// <summary>
    /// For an absent IssueInstant; unparseable text is IssueInstantInvalid instead.
    /// </summary>
    public IssueInstantMissing(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(IssueInstantMissing), "SAML message is missing IssueInstant.")
    {
    }
}
