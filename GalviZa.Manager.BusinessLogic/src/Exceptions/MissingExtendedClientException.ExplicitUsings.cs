/*
 * Declares a serializable exception with no extra state; its three constructors pass any message
 * and inner exception straight to the base Exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class MissingExtendedClientException : Exception
    {
        public MissingExtendedClientException()
        {
        }

        public MissingExtendedClientException(string message) : base(message)
        {
        }

        public MissingExtendedClientException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
