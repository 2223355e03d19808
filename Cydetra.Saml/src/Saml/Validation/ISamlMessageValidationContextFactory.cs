namespace Cydetra.Saml.Validation;

public interface ISamlMessageValidationContextFactory
{
    /// <summary>
    /// Builds the context that the response checks add their errors to.
    /// </summary>
    Task<ISamlMessageValidationContext> CreateResponseValidationContext(UnvalidatedSamlMessage message);
}
