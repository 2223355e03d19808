namespace Cydetra.Saml.Models;

/// <summary>
/// The authentication context a service provider asks the identity provider for.
/// </summary>
public class RequestedAuthenticationContext
{
    public ICollection<Uri> ContextClassReferences { get; set; } = new List<Uri>();

    public Comparison Comparison { get; set; }

    /// <summary>
    /// The kind of URI that context class and declaration references are read as.
    /// </summary>
    public UriKind ContextClassReferenceUriKind { get; set; } = UriKind.Absolute;

    /// <summary>
    /// Decides the Minimum, Better and Maximum comparisons. By default the context class of the
    /// response must be one of the requested ones.
    /// </summary>
    public Func<ResponseAuthnStatementContext, bool> ContextClassReferenceValidator { get; set; } =
        context => context.RequestedAuthenticationContext.ContextClassReferences.Contains(context.ContextClassReference);
}
