namespace Cydetra.Saml.Validation.Errors;

public class AssertionAuthStatementMissing : SamlMessageValidationError
{
    /// <summary>
    /// Counterpart of AssertionAuthStatementTooMany, for a count of zero.
    /// </summary>
    public AssertionAuthStatementMissing(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(AssertionAuthStatementMissing), "SAML assertion does not contain an authentication statement.")
    {
    }
}
