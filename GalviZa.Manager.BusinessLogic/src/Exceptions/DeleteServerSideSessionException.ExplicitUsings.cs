/*
 * Declares a serializable exception type that carries only a message and an optional inner
 * exception, adding no fields of its own to Exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class DeleteServerSideSessionException : Exception
    {
        public DeleteServerSideSessionException()
        {
        }

        public DeleteServerSideSessionException(string message) : base(message)
        {
        }

        public DeleteServerSideSessionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
