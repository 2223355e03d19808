/*
 * Delivers a generated message as an HTTP redirect to the destination, with the prepared query
 * string appended.
 */
using System;
using IdentityServer4.Saml.Models;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using IdentityServer4.Saml.Extensions;

namespace IdentityServer4.Saml.Generators.Models
{
    public class GeneratedRedirectMessage : GeneratedMessage
    {
        public string QueryString { get; set; }
        
        public override Task SetResponse(HttpContext context, string destination)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(destination));
            }
            
            if (QueryString == null)
            {
                throw new ArgumentNullException(nameof(QueryString));
            }

            // Passing false makes this a temporary (302) redirect. A trailing slash is removed
            // first, so a destination ending in /slo/ becomes .../slo?SAMLRequest=...; the query
            // is appended with ? without checking for an existing query.
            context.Response.Redirect($"{destination.RemoveTrailingSlash()}?{QueryString}", false);
            return Task.CompletedTask;
        }
    }
}
