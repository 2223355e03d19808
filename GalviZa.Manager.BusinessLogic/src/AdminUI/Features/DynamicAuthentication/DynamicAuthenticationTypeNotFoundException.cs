/*
 * Thrown by ToModel and ToDto when Type is neither OIDC nor SAML, through the parameterless
 * constructor, so no custom message is given.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationTypeNotFoundException : Exception
    {
        public DynamicAuthenticationTypeNotFoundException()
        {
        }

        public DynamicAuthenticationTypeNotFoundException(string message) : base(message)
        {
        }

        public DynamicAuthenticationTypeNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
