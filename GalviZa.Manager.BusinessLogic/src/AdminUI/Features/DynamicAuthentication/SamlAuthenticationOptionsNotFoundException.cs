/*
 * Thrown without arguments by the SAML reader when a stored SAML provider has no authentication
 * options, so the default Exception message applies.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class SamlAuthenticationOptionsNotFoundException : Exception
    {
        public SamlAuthenticationOptionsNotFoundException()
        {
        }

        public SamlAuthenticationOptionsNotFoundException(string message) : base(message)
        {
        }

        public SamlAuthenticationOptionsNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
