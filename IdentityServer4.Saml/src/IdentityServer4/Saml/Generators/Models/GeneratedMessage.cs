/*
 * Base type for a SAML message that is ready to send. It carries the message, relay state and
 * error details, and each subclass writes it to the HTTP response in SetResponse. Subclasses can
 * use a shared helper that adds Content-Security-Policy headers.
 */
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Models;

namespace IdentityServer4.Saml.Generators.Models
{
    public abstract class GeneratedMessage
    {
        public Saml2Message Message { get; set; }
        public string RelayState { get; set; }
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
        /// <summary>
        /// Only Error decides this; an ErrorDescription with an empty or whitespace Error still
        /// counts as no error.
        /// </summary>
        public bool IsError => !string.IsNullOrWhiteSpace(Error);
        public abstract Task SetResponse(HttpContext context, string destination);

        /// <summary>
        /// Sets the standard and the X- prefixed CSP header to the same policy, with
        /// frame-ancestors limited to the given origin. A header that is already present is left
        /// unchanged, not overwritten.
        /// </summary>
        protected static void AddCspHeaders(HttpContext context, string origin)
        {
            var cspValue = $"default-src 'none'; frame-ancestors {origin}; script-src 'unsafe-inline' 'sha256-VuNUSJ59bpCpw62HM2JG/hCyGiqoPN3NqGvNXQPU+rY=';";
            if (!context.Response.Headers.ContainsKey("Content-Security-Policy"))
            {
                context.Response.Headers.Add("Content-Security-Policy", cspValue);
            }
            if (!context.Response.Headers.ContainsKey("X-Content-Security-Policy"))
            {
                context.Response.Headers.Add("X-Content-Security-Policy", cspValue);
            }
        }
    }
}
