namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlException; it is not part of the artifact exception family.
/// </summary>
public class SigningKeyException : SamlException
{
    public SigningKeyException(string message) : base(message)
    {
    }

    public SigningKeyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
