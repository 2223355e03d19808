/*
 * Serializable exception named for a missing Sp certificate. It offers parameterless, message and
 * message-plus-inner constructors, each forwarding directly to the matching Exception constructor.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationSpCertificateNotFoundException : Exception
    {
        public DynamicAuthenticationSpCertificateNotFoundException() : base()
        {

        }
        public DynamicAuthenticationSpCertificateNotFoundException(string message) : base(message)
        {
        }

        public DynamicAuthenticationSpCertificateNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
