/*
 * Keeps the SAML correlation value in one response cookie named "Saml2pCorrelation": Add writes
 * it, Get reads it back on a later request, and Remove deletes it. The cookie settings come from
 * the options' CorrelationCookie builder, which is read once when this store is constructed.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Cookies
{
    public class CookieCorrelationStore : ISamlCorrelationStore
    {
        private readonly IHttpContextAccessor contextAccessor;
        private readonly Saml2pAuthenticationOptions options;

        public CookieCorrelationStore(IHttpContextAccessor contextAccessor, IOptionsMonitor<Saml2pAuthenticationOptions> options)
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
            // CurrentValue is captured here, so later reloads through the monitor are not seen by
            // this instance.
            this.options = options.CurrentValue ?? throw new ArgumentNullException(nameof(options));
        }

        public Task Add(HttpResponse response, string value)
        {
            var cookieOptions = options.CorrelationCookie.Build(contextAccessor.HttpContext);
            response.Cookies.Append("Saml2pCorrelation", value, cookieOptions);

            return Task.CompletedTask;
        }

        public Task<string> Get(HttpRequest request)
        {
            // A missing cookie leaves value null, so callers get a null result rather than an
            // exception.
            request.Cookies.TryGetValue("Saml2pCorrelation", out var value);

            return Task.FromResult(value);
        }

        public Task Remove(HttpResponse response)
        {
            response.Cookies.Delete("Saml2pCorrelation");

            return Task.CompletedTask;
        }
    }
}
