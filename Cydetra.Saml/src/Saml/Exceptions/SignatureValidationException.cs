namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlException; it is not part of the artifact exception family.
/// </summary>
public class SignatureValidationException : SamlException
{
    public SignatureValidationException(string message) : base(message)
    {
    }

    public SignatureValidationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
