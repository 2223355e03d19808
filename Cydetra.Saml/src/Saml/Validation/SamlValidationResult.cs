namespace Cydetra.Saml.Validation;

/// <summary>
/// Outcome of a validation step; the message goes with every outcome, errors included.
/// </summary>
public class SamlValidationResult
{
    public SamlValidationResult(ValidatedSamlMessage message)
    {
        ValidatedMessage = message;
    }

    public SamlValidationResult(ValidatedSamlMessage message, string error, string errorDescription = null, string debugDetails = null)
    {
        ValidatedMessage = message;
        IsError = true;
        Error = error;
        ErrorDescription = errorDescription;
        DebugDetails = debugDetails;
    }

    public ValidatedSamlMessage ValidatedMessage { get; }

    public bool IsError { get; }

    public string Error { get; }

    public string ErrorDescription { get; }

    public string DebugDetails { get; }
}
