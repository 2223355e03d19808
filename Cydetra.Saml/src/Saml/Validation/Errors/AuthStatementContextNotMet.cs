using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Errors;

public class AuthStatementContextNotMet : SamlMessageValidationError
{
    /// <summary>
    /// Requested contexts are joined with commas and the comparison prints as its enum name. A null
    /// received context shows as empty quotes.
    /// </summary>
    public AuthStatementContextNotMet(Type validator, string serviceProviderEntityId, ICollection<Uri> requestedContexts, Uri receivedContext, Comparison comparison)
        : base(validator, serviceProviderEntityId, nameof(AuthStatementContextNotMet), $"Subject was not authenticated using a required authentication context. Requested ({comparison}): '{string.Join(", ", requestedContexts)}'. Received: '{receivedContext}'")
    {
    }
}
