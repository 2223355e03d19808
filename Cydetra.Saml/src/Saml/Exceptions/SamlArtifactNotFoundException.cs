namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlArtifactException, so catching that base type also catches this.
/// </summary>
public class SamlArtifactNotFoundException : SamlArtifactException
{
    public SamlArtifactNotFoundException(string message) : base(message)
    {
    }

    public SamlArtifactNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
