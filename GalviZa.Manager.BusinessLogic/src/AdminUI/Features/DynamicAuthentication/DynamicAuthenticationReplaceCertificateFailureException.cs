/*
 * Serializable exception named for a failed certificate replacement. It offers parameterless,
 * message and message-plus-inner constructors, each forwarding directly to the matching Exception
 * constructor.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationReplaceCertificateFailureException : Exception
    {
        public DynamicAuthenticationReplaceCertificateFailureException() : base()
        {

        }
        public DynamicAuthenticationReplaceCertificateFailureException(string message) : base(message)
        {
        }

        public DynamicAuthenticationReplaceCertificateFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
