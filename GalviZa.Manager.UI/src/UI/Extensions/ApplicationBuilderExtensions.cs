/*
 * Wraps middleware registration in named extension methods; each adds one middleware to the
 * pipeline where it is called, so call order sets the order requests pass through them.
 */
using GalviZa.Manager.UI.Middleware;
using GalviZa.Shared.Middleware;
using Microsoft.AspNetCore.Builder;

namespace GalviZa.Manager.UI.Extensions
{
    public static class ApplicationBuilderExtensions
    {
        public static void InterceptSignInOidc(this IApplicationBuilder applicationBuilder)
        {
            applicationBuilder.UseMiddleware<OidcSignInMiddleware>();
        }

        public static void InterceptXForwardedPrefix(this IApplicationBuilder applicationBuilder)
        {
            applicationBuilder.UseMiddleware<XForwardedPrefixMiddleware>();
        }
    }
}
