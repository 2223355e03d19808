/*
 * Pairs a SAML endpoint name with the handler type to resolve for it.
 */
using System;
using IdentityServer4.Hosting;

namespace IdentityServer4.Saml.Hosting
{
    internal class SamlEndpointMapping
    {
        public SamlEndpointName Endpoint { get; set; }
        public Type Handler { get; set; }
    }
}
