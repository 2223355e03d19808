/*
 * Configuration exception for a service provider that cannot be found. It needs a message and may
 * carry an inner exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class NoSuchSamlServiceProviderException : ConfigureSamlServiceProviderException
    {
        public NoSuchSamlServiceProviderException(string message) : base(message)
        {
        }

        public NoSuchSamlServiceProviderException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
