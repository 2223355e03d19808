namespace Cydetra.Saml.Validation.Errors;

public class SamlResponseSignatureRequired : SignatureValidatorError
{
    /// <summary>
    /// Both flags are printed so the log shows which of the two parts was signed.
    /// </summary>
    public SamlResponseSignatureRequired(Type validator, string serviceProviderEntityId, bool isMessageSigned, bool isAssertionSigned)
        : base(validator, serviceProviderEntityId, nameof(SamlResponseSignatureRequired), $"SAML response or its assertion must be signed. Message signed: {isMessageSigned}, assertion signed: {isAssertionSigned}")
    {
    }
}
