namespace Cydetra.Saml.Exceptions;

public class ValidatorException : SamlException
{
    /// <summary>
    /// Without arguments, the message is the fixed generic validation text.
    /// </summary>
    public ValidatorException() : base("SAML message validation failed")
    {
    }

    public ValidatorException(string message) : base(message)
    {
    }

    public ValidatorException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
