/*
 * Delivers a generated message as an HTML form-post page, with caching turned off and framing
 * limited to the destination's origin.
 */
using System;
using Microsoft.AspNetCore.Http;
using IdentityServer4.Extensions;
using IdentityServer4.Saml.Extensions;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators.Models
{
    public class GeneratedPostMessage : GeneratedMessage
    {
        public string FormPostHtml { get; set; }
        
        /// <summary>
        /// All three checks run before the response is touched, so nothing is written when any of
        /// them fails.
        /// </summary>
        public override async Task SetResponse(HttpContext context, string destination)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(destination));
            }
            
            if (FormPostHtml == null)
            {
                throw new ArgumentNullException(nameof(FormPostHtml));
            }
            
            context.Response.SetNoCache();
            // The origin for frame-ancestors comes from the destination URL, so only the receiving
            // site may frame this page.
            AddCspHeaders(context, destination.GetOrigin());

            await context.Response.WriteHtmlAsync(FormPostHtml);
        }
    }
}
