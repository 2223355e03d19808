/*
 * Moves a proxy-supplied prefix from the request path into PathBase.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.UI.Middleware;

public class XForwardedPrefixMiddleware : IMiddleware
{
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        if (context.Request.Headers.TryGetValue("X-Forwarded-Prefix", out var forwardedPrefix))
        {
            // With several header values the last wins; prefix /admin and path /admin/home give
            // PathBase /admin and Path /home.
            context.Request.PathBase = forwardedPrefix.Last();
            if (context.Request.Path.StartsWithSegments(context.Request.PathBase, out var remainder))
            {
                context.Request.Path = remainder;
            }
        }

        await next.Invoke(context);
    }
}
