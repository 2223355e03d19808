namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlException, so catching the base also catches parsing failures.
/// </summary>
public class SamlXmlParsingException : SamlException
{
    public SamlXmlParsingException(string message) : base(message)
    {
    }

    public SamlXmlParsingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
