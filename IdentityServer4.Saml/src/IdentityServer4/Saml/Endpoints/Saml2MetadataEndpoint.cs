using System;
using System.Threading.Tasks;
using IdentityServer4.Extensions;
using IdentityServer4.Hosting;
using IdentityServer4.Saml.Endpoints.Results;
using IdentityServer4.Saml.Generators.Interfaces;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Endpoints
{
    /// <summary>Serves the identity provider's metadata document (GET .../saml/metadata).</summary>
    internal class Saml2MetadataEndpoint : IEndpointHandler
    {
        private readonly IIdentityProviderMetadataGenerator metadataGenerator;

        public Saml2MetadataEndpoint(IIdentityProviderMetadataGenerator metadataGenerator)
        {
            this.metadataGenerator = metadataGenerator ?? throw new ArgumentNullException(nameof(metadataGenerator));
        }

        public async Task<IEndpointResult> ProcessAsync(HttpContext context)
        {
            // Only GET is served; any other method gets 405 with no body.
            if (!HttpMethods.IsGet(context.Request.Method))
            {
                return new SamlStatusCodeResult(StatusCodes.Status405MethodNotAllowed);
            }

            // Built on every request from this request's base URL and the issuer URI; nothing is
            // cached here.
            var metadata = await metadataGenerator.GenerateMetadata(SamlEndpointRequest.GetBaseUrl(context), context.GetIdentityServerIssuerUri());
            return new MetadataResult(metadata);
        }
    }
}
