/*
 * Exception type with the three usual constructors, adding no members or behavior of its own.
 */
namespace GalviZa.Manager.BusinessLogic.Exceptions;

[Serializable]
public class MissingExtendedClientException : Exception
{
    public MissingExtendedClientException() { }
    public MissingExtendedClientException(string message) : base(message) { }
    public MissingExtendedClientException(string message, Exception inner) : base(message, inner) { }
}
