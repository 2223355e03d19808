/*
 * Exception type that adds nothing to Exception but its own type; its three constructors pass an
 * optional message and inner exception straight to the base class.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class ConfigureSamlServiceProviderException : Exception
    {
        public ConfigureSamlServiceProviderException()
        {
        }

        public ConfigureSamlServiceProviderException(string message) : base(message)
        {
        }

        public ConfigureSamlServiceProviderException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
