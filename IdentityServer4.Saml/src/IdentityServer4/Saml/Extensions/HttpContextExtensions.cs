using IdentityServer4.Saml.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Extensions
{
    public static class HttpContextExtensions
    {
        public static string GetSamlSpAcsEndpoint(this HttpContext context, string acsPath)
        {
            var root = $"{context.Request.Scheme}://{context.Request.Host.ToString()}";
            var fullPath = OriginalPathBase(context) + acsPath;
            return root + fullPath;
        }
       
        private static PathString OriginalPathBase(this HttpContext context)
        {
            // Look at the path base from the feature first.
            var authFeature = context.Features.Get<IAuthenticationFeature>();
            if (authFeature != null)
            {
                return authFeature.OriginalPathBase;
            }
            // This shouldn't happen under normal circumstances, how did the context or path base get replaced?
            return context.Request.PathBase;
        }
    }
}
