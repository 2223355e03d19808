using System.Collections.Specialized;
using System.Threading.Tasks;
using IdentityServer4.Extensions;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Endpoints
{
    /// <summary>What the SAML endpoints share: reading a message from either binding, and the request's base URL.</summary>
    internal static class SamlEndpointRequest
    {
        public const string RedirectBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
        public const string PostBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

        /// <summary>The parameters and binding of a GET (redirect) or POST request; null for any other method.</summary>
        public static async Task<(NameValueCollection Parameters, string Binding)?> ReadMessage(HttpContext context)
        {
            if (HttpMethods.IsGet(context.Request.Method))
            {
                return (context.Request.Query.AsNameValueCollection(), RedirectBinding);
            }

            if (HttpMethods.IsPost(context.Request.Method) && context.Request.HasFormContentType)
            {
                return ((await context.Request.ReadFormAsync()).AsNameValueCollection(), PostBinding);
            }

            return null;
        }

        public static string GetBaseUrl(HttpContext context) =>
            context.Request.Scheme + "://" + context.Request.Host + context.Request.PathBase;
    }
}
