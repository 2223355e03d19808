namespace Cydetra.Saml.Validation.Errors;

public class ResponseInResponseToMissing : SamlMessageValidationError
{
    /// <summary>
    /// Only for the case where the assertion carries InResponseTo and the response does not.
    /// </summary>
    public ResponseInResponseToMissing(Type validator, string serviceProviderEntityId)
        : base(validator, serviceProviderEntityId, nameof(ResponseInResponseToMissing), "SAML response has no InResponseTo value, but its assertion has one.")
    {
    }
}
