namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlArtifactException, so catching that base type also catches this.
/// </summary>
public class SamlArtifactTypeNotSupportedException : SamlArtifactException
{
    public SamlArtifactTypeNotSupportedException(string message) : base(message)
    {
    }

    public SamlArtifactTypeNotSupportedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
