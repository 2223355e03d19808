/*
 * Serializable exception named for missing OIDC authentication options, with parameterless,
 * message and message-plus-inner constructors that forward to Exception.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class OidcAuthenticationOptionsNotFoundException : Exception
    {
        public OidcAuthenticationOptionsNotFoundException()
        {
        }

        public OidcAuthenticationOptionsNotFoundException(string message) : base(message)
        {
        }

        public OidcAuthenticationOptionsNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
