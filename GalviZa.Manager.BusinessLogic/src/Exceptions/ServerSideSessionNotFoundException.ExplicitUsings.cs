/*
 * Declares a serializable exception type with no state of its own, built with no arguments, a
 * message, or a message plus an inner exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class ServerSideSessionNotFoundException : Exception
    {
        public ServerSideSessionNotFoundException()
        {
        }

        public ServerSideSessionNotFoundException(string message) : base(message)
        {
        }

        public ServerSideSessionNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
