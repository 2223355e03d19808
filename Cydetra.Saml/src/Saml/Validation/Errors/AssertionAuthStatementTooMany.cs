namespace Cydetra.Saml.Validation.Errors;

public class AssertionAuthStatementTooMany : SamlMessageValidationError
{
    /// <summary>
    /// The count is printed as given, so 2 gives "2 authentication statements".
    /// </summary>
    public AssertionAuthStatementTooMany(Type validator, string serviceProviderEntityId, int count)
        : base(validator, serviceProviderEntityId, nameof(AssertionAuthStatementTooMany), $"SAML assertion contains {count} authentication statements; only one is supported.")
    {
    }
}
