/*
 * Wraps any mapping or repository error during the store's Add; the store passes only the original
 * message, without the inner exception.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationCreationFailureException : Exception
    {
        public DynamicAuthenticationCreationFailureException(string message) : base(message)
        {
        }

        public DynamicAuthenticationCreationFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
