namespace Cydetra.Saml.Validation;

/// <summary>
/// Runs after the built-in checks of a single sign-on response; it may add errors or mark errors
/// as ignored.
/// </summary>
public interface ICustomSamlValidationOverride
{
    Task ValidateSamlSSOResponse(ISamlMessageValidationContext validationContext);
}
