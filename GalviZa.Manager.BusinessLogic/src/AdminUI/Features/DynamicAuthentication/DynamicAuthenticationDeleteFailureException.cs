/*
 * Wraps any repository error during the store's Delete, carrying only the original message; an
 * overload also accepts an inner exception.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationDeleteFailureException : Exception
    {
        public DynamicAuthenticationDeleteFailureException(string message) : base(message)
        {
        }

        public DynamicAuthenticationDeleteFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
