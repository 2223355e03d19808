/*
 * Holds an identity provider endpoint URI with its binding type, and converts it to a Service that
 * carries the SAML 2.0 binding URN string.
 */
using System;
using IdentityServer4.Saml;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Models;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlEndpoint
    {
        public Uri Endpoint { get; }
        
        public SamlBindingTypes BindingType { get; }

        public SamlEndpoint(string endpoint, SamlBindingTypes bindingType)
        {
            if (endpoint == null) throw new ArgumentNullException(nameof(endpoint));
            
            // Throws UriFormatException when the string cannot be parsed as a URI.
            Endpoint = new Uri(endpoint);
            BindingType = bindingType;
        }

        internal Service ToService()
        {
            // Only HttpPost and HttpRedirect map to URNs; any other binding type throws
            // ArgumentOutOfRangeException.
            var binding = BindingType switch
            {
                SamlBindingTypes.HttpPost => "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
                SamlBindingTypes.HttpRedirect => "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
                _ => throw new ArgumentOutOfRangeException()
            };

            return new Service(binding, Endpoint.OriginalString, 0, false);
        }
    }
}
