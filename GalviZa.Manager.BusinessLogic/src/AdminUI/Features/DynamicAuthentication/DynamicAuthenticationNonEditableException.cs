/*
 * Serializable exception named for changes to a non-editable provider; both constructors require a
 * message, and one also takes an inner exception.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationNonEditableException : Exception
    {
        public DynamicAuthenticationNonEditableException(string message) : base(message)
        {
        }

        public DynamicAuthenticationNonEditableException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
