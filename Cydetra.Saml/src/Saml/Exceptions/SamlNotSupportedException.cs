namespace Cydetra.Saml.Exceptions;

/// <summary>
/// Derives from SamlException, so a catch for the base catches this too.
/// </summary>
public class SamlNotSupportedException : SamlException
{
    public SamlNotSupportedException(string message) : base(message)
    {
    }

    public SamlNotSupportedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
