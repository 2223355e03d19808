namespace Cydetra.Saml.Exceptions;

/// <summary>
/// Base for artifact errors; catching it also catches not-found and unsupported-type errors.
/// </summary>
public class SamlArtifactException : SamlException
{
    public SamlArtifactException(string message) : base(message)
    {
    }

    public SamlArtifactException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
