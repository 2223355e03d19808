namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SamlException, so catching the base also catches signing failures.
/// </summary>
public class SamlSigningException : SamlException
{
    public SamlSigningException(string message) : base(message)
    {
    }

    public SamlSigningException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
