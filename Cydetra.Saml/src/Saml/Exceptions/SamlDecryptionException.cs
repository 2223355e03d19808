namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlException, so catching the base also catches decryption failures.
/// </summary>
public class SamlDecryptionException : SamlException
{
    public SamlDecryptionException(string message) : base(message)
    {
    }

    public SamlDecryptionException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
