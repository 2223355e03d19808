namespace Cydetra.Saml.Validation;

/// <summary>
/// One check of a received message; it adds its errors to the context instead of stopping.
/// </summary>
public interface ISamlMessageValidator
{
    Task Validate(ISamlMessageValidationContext validationContext);
}
