namespace Cydetra.Saml.Validation.Errors;

/// <summary>
/// One failed check of a SAML message. A custom validation override may set Ignore, and an
/// ignored error no longer fails the message.
/// </summary>
public class SamlMessageValidationError
{
    public SamlMessageValidationError(Type validator, string serviceProviderEntityId, string error, string errorDescription)
    {
        Validator = validator;
        ServiceProviderEntityId = serviceProviderEntityId;
        Error = error;
        ErrorDescription = errorDescription;
    }

    public Type Validator { get; }

    public string ServiceProviderEntityId { get; }

    public string Error { get; }

    public string ErrorDescription { get; }

    public bool Ignore { get; set; }
}
