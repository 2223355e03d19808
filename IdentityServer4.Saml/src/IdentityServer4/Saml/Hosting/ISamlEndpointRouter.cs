/*
 * Internal contract that picks the endpoint handler for an HTTP request.
 */
using IdentityServer4.Hosting;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Hosting
{
    interface ISamlEndpointRouter
    {
        IEndpointHandler Find(HttpContext context);
    }
}
