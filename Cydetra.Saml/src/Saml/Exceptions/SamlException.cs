namespace Cydetra.Saml.Exceptions;

/// <summary>
/// Base of the SAML library's exceptions.
/// </summary>
public class SamlException : Exception
{
    public SamlException(string message) : base(message)
    {
    }

    public SamlException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
