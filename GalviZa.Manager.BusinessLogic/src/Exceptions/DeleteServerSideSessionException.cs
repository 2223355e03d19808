/*
 * Exception type with the three usual constructors, adding no members or behavior of its own.
 */
namespace GalviZa.Manager.BusinessLogic.Exceptions;

[Serializable]
public class DeleteServerSideSessionException : Exception
{
    public DeleteServerSideSessionException() { }

    public DeleteServerSideSessionException(string message) : base(message) { }

    public DeleteServerSideSessionException(string message, Exception innerException) : base(message, innerException) { }
}
