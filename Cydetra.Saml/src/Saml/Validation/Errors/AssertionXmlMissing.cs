namespace Cydetra.Saml.Validation.Errors;

public class AssertionXmlMissing : SamlMessageValidationError
{
    /// <summary>
    /// The message speaks of parsing, so this also covers assertions that could not be read.
    /// </summary>
    public AssertionXmlMissing(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(AssertionXmlMissing), "Cannot parse SAML response assertions.")
    {
    }
}
