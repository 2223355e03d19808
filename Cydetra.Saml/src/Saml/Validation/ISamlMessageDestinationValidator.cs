namespace Cydetra.Saml.Validation;

/// <summary>
/// Takes an already validated message, not the raw one.
/// </summary>
public interface ISamlMessageDestinationValidator
{
    Task<SamlValidationResult> Validate(ValidatedSamlMessage message);
}
