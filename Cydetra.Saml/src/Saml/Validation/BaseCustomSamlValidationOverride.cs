namespace Cydetra.Saml.Validation;

/// <summary>
/// An override that changes nothing unless a subclass does.
/// </summary>
public abstract class BaseCustomSamlValidationOverride : ICustomSamlValidationOverride
{
    public virtual Task ValidateSamlSSOResponse(ISamlMessageValidationContext validationContext) => Task.CompletedTask;
}
