/*
 * Exception type with the three usual constructors, adding no members or behavior of its own.
 */
namespace GalviZa.Manager.BusinessLogic.Exceptions;

[Serializable]
public class ServerSideSessionNotFoundException : Exception
{
    public ServerSideSessionNotFoundException() { }

    public ServerSideSessionNotFoundException(string message) : base(message) { }

    public ServerSideSessionNotFoundException(string message, Exception inner) : base(message, inner) { }
}
