/*
 * Holds the HTTP context accessor so that each Create call can return a new service provider
 * metadata generator for the given SamlSpOptions. A null accessor is rejected at construction.
 */
using System;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Generators;
using IdentityServer4.Saml.Generators.Interfaces;
using Microsoft.AspNetCore.Http;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class ServiceProviderMetadataGeneratorFactory : ISamlFactory<IServiceProviderMetadataGenerator>
    {
        private readonly IHttpContextAccessor contextAccessor;

        public ServiceProviderMetadataGeneratorFactory(IHttpContextAccessor contextAccessor)
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
        }
        
        public IServiceProviderMetadataGenerator Create(SamlSpOptions options)
        {
            // No generator instance is shared between calls.
            return new ServiceProviderMetadataGenerator(contextAccessor, options);
        }
    }
}
