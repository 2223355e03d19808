/*
 * Writes a SAML entity descriptor, converted to metadata XML, as the HTTP response body with the
 * SAML metadata media type.
 */
using IdentityServer4.Hosting;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Models;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Endpoints.Results
{
    internal class MetadataResult : IEndpointResult
    {
        private readonly Saml2EntityDescriptor entity;

        public MetadataResult(Saml2EntityDescriptor entity)
        {
            this.entity = entity;
        }

        public Task ExecuteAsync(HttpContext context)
        {
            // The content type is set before writing because headers can no longer change once the
            // body starts.
            context.Response.ContentType = "application/samlmetadata+xml";
            return context.Response.WriteAsync(entity.ToMetadata());
        }
    }
}
