namespace Cydetra.Saml.Validation;

/// <summary>
/// One link of a validator chain; it holds what it validates.
/// </summary>
public interface IValidator
{
    Task<SamlValidationResult> Validate();
}
