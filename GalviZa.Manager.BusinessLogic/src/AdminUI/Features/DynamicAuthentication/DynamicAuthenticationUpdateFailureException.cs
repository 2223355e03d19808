/*
 * Wraps errors from the store's Update, including its own not-found case, carrying only the
 * original exception's message.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationUpdateFailureException : Exception
    {
        public DynamicAuthenticationUpdateFailureException(string message) : base(message)
        {
        }

        public DynamicAuthenticationUpdateFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
