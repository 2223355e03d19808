/*
 * Thrown by the OIDC mapper when any scope is blank or contains a space; constructors take a
 * message and optionally an inner exception.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationContainsInvalidScopeException : Exception
    {
        public DynamicAuthenticationContainsInvalidScopeException(string message) : base(message)
        {
        }

        public DynamicAuthenticationContainsInvalidScopeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
