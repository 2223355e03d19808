namespace Cydetra.Saml.Models;

/// <summary>
/// What a ContextClassReferenceValidator decides on: the requested context, the response and the
/// context class that the response's authentication statement names.
/// </summary>
public class ResponseAuthnStatementContext
{
    public ResponseAuthnStatementContext(RequestedAuthenticationContext requestedAuthenticationContext, SamlResponse response, Uri contextClassReference)
    {
        RequestedAuthenticationContext = requestedAuthenticationContext;
        Response = response;
        ContextClassReference = contextClassReference;
    }

    public RequestedAuthenticationContext RequestedAuthenticationContext { get; }

    public SamlResponse Response { get; }

    public Uri ContextClassReference { get; }
}
