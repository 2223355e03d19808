/*
 * Builds this service provider's SAML metadata from SamlSpOptions. The base class creates the
 * entity descriptor from the entity id, signing certificate and metadata settings. This class then
 * adds one service-provider SSO role with its keys, protocol and assertion consumer endpoints. The
 * endpoint URL is computed from the current HttpContext, so generation must happen during a
 * request.
 */
using System;
using Microsoft.AspNetCore.Http;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;
using Cydetra.IdentityModel.Metadata;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators
{
    public class ServiceProviderMetadataGenerator : BaseMetadataGenerator, IServiceProviderMetadataGenerator
    {
        private readonly IHttpContextAccessor contextAccessor;
        private readonly SamlSpOptions options;

        public ServiceProviderMetadataGenerator(
            IHttpContextAccessor contextAccessor,
            SamlSpOptions options
        )
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }
        
        /// <summary>
        /// Runs synchronously; the Task only fits the interface. A new descriptor is built on every
        /// call.
        /// </summary>
        public Task<Saml2EntityDescriptor> GenerateMetadata()
        {
            var entityDescriptor = GenerateEntityDescriptor(options.EntityId, options.SigningCertificate, options.Metadata);
            entityDescriptor.RoleDescriptors.Add(GetSpDescriptor());
            return Task.FromResult(entityDescriptor);
        }

        private ServiceProviderSingleSignOnDescriptor GetSpDescriptor()
        {
            var result = new ServiceProviderSingleSignOnDescriptor();

            // The flag is set only when the option is on; otherwise the descriptor's default value
            // is kept.
            if (options.AuthenticationRequestsSigned)
            {
                result.AuthenticationRequestsSigned = true;
            }

            // A key descriptor is added only for each certificate that is configured; with neither
            // certificate the role lists no keys.
            if (options.SigningCertificate != null)
            {
                result.Keys.Add(GetSigningKeyDescriptor(options.SigningCertificate));
            }

            if (options.EncryptionCertificate != null)
            {
                result.Keys.Add(GetEncryptionKeyDescriptor(options.EncryptionCertificate));
            }

            result.ProtocolsSupported.Add(new Uri("urn:oasis:names:tc:SAML:2.0:protocol"));

            // Each dictionary key matches the endpoint's own index: 1 for HTTP-POST and 2 for
            // HTTP-Redirect. Both point at the same consumer URL, which the Uri constructor
            // requires to be absolute.
            result.AssertionConsumerServices.Add(
                1,
                new IndexedEndpoint(
                    1,
                    new Uri("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"),
                    new Uri(options.GetSamlSpAcsEndpoint(contextAccessor.HttpContext))
                )
            );

            result.AssertionConsumerServices.Add(
                2,
                new IndexedEndpoint(
                    2,
                    new Uri("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"),
                    new Uri(options.GetSamlSpAcsEndpoint(contextAccessor.HttpContext))
                )
            );

            return result;
        }
    }
}
