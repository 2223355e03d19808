namespace Cydetra.Saml.Exceptions;

/// <summary>
/// Derives from SamlException, so a catch for the base catches this too.
/// </summary>
public class SamlMessageGeneratorException : SamlException
{
    public SamlMessageGeneratorException(string message) : base(message)
    {
    }

    public SamlMessageGeneratorException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
