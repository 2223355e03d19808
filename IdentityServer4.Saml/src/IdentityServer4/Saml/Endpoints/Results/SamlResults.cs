using System;
using System.Threading.Tasks;
using IdentityServer4.Hosting;
using IdentityServer4.Saml.Generators.Models;
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Saml.Endpoints.Results
{
    /// <summary>Sends a generated SAML message to its destination (redirect or auto-posting form).</summary>
    internal class SamlMessageResult : IEndpointResult
    {
        private readonly GeneratedMessage message;
        private readonly string destination;

        public SamlMessageResult(GeneratedMessage message, string destination)
        {
            this.message = message ?? throw new ArgumentNullException(nameof(message));
            this.destination = destination ?? throw new ArgumentNullException(nameof(destination));
        }

        /// <summary>
        /// The message decides the binding form. Destination is the service provider's location the
        /// endpoints pass in, such as the ACS.
        /// </summary>
        public Task ExecuteAsync(HttpContext context) => message.SetResponse(context, destination);
    }

    /// <summary>Redirects the browser to a page of the identity server.</summary>
    internal class SamlRedirectResult : IEndpointResult
    {
        private readonly string url;

        public SamlRedirectResult(string url)
        {
            this.url = url ?? throw new ArgumentNullException(nameof(url));
        }

        public Task ExecuteAsync(HttpContext context)
        {
            // Redirect sends a 302 to the URL exactly as given, so callers must build the full URL
            // with its query.
            context.Response.Redirect(url);
            return Task.CompletedTask;
        }
    }

    /// <summary>A status code, with the error text as body when there is one.</summary>
    internal class SamlStatusCodeResult : IEndpointResult
    {
        private readonly int statusCode;
        private readonly string text;

        /// <summary>
        /// A null text sends only the status, with an empty body.
        /// </summary>
        public SamlStatusCodeResult(int statusCode, string text = null)
        {
            this.statusCode = statusCode;
            this.text = text;
        }

        public async Task ExecuteAsync(HttpContext context)
        {
            context.Response.StatusCode = statusCode;
            // The content type is set only when there is a body, and before writing, because
            // headers go out with the first write.
            if (text != null)
            {
                context.Response.ContentType = "text/plain; charset=UTF-8";
                await context.Response.WriteAsync(text);
            }
        }
    }

    /// <summary>An HTML page, with the headers the caller sets first.</summary>
    internal class SamlHtmlResult : IEndpointResult
    {
        private readonly string html;
        private readonly Action<HttpResponse> setHeaders;

        public SamlHtmlResult(string html, Action<HttpResponse> setHeaders = null)
        {
            this.html = html ?? throw new ArgumentNullException(nameof(html));
            this.setHeaders = setHeaders;
        }

        public async Task ExecuteAsync(HttpContext context)
        {
            // This is set before setHeaders so a caller can override caching; every header must be
            // set before the body is written.
            context.Response.Headers["Cache-Control"] = "no-store, no-cache, max-age=0";
            setHeaders?.Invoke(context.Response);
            context.Response.ContentType = "text/html; charset=UTF-8";
            await context.Response.WriteAsync(html);
        }
    }
}
