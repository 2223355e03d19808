/*
 * Serializable exception named for a failed certificate removal. It offers parameterless, message
 * and message-plus-inner constructors, each forwarding directly to the matching Exception
 * constructor.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationRemoveCertificateFailureException : Exception
    {
        public DynamicAuthenticationRemoveCertificateFailureException() : base()
        {

        }
        public DynamicAuthenticationRemoveCertificateFailureException(string message) : base(message)
        {
        }

        public DynamicAuthenticationRemoveCertificateFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
