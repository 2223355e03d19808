namespace Cydetra.Saml.Exceptions;

/// <summary>
/// Derives from SamlException directly, so SamlArtifactException handlers don't catch it.
/// </summary>
public class SamlArtifactResolveException : SamlException
{
    public SamlArtifactResolveException(string message) : base(message)
    {
    }

    public SamlArtifactResolveException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
