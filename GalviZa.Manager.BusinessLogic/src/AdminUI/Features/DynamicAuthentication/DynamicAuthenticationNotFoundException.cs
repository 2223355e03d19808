/*
 * Thrown by the store when Update finds no provider for the scheme, or when a just-written
 * provider cannot be read back.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationNotFoundException : Exception
    {
        public DynamicAuthenticationNotFoundException(string message) : base(message)
        {
        }

        public DynamicAuthenticationNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
