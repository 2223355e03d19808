/*
 * Thrown by the Duende mapper for a provider type it cannot build or read, with the type's name as
 * the message.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationTypeNotSupportedException : Exception
    {
        public DynamicAuthenticationTypeNotSupportedException(string message) : base(message)
        {
        }

        public DynamicAuthenticationTypeNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
