/*
 * Adds request middleware that runs the rest of the pipeline and handles one exception type from
 * the policy engine. A PolicyCompilationException becomes a bare 599 status response instead of
 * propagating. Exceptions of any other type pass through unchanged.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.Authorization
{
    public static class EnforcerMiddleware
    {
        public static IApplicationBuilder UseEnforcerExceptionMiddleware(this IApplicationBuilder builder)
        {
            // Only requests handled after this point in the pipeline are covered, so registration
            // order matters.
            return builder.UseMiddleware<EnforcerExceptionMiddleware>();
        }
    }

    public class EnforcerExceptionMiddleware
    {
        private readonly RequestDelegate next;

        public EnforcerExceptionMiddleware(RequestDelegate next)
        {
            ArgumentNullException.ThrowIfNull(next, nameof(next));

            this.next = next;
        }

        public async Task Invoke(HttpContext httpContext)
        {
            ArgumentNullException.ThrowIfNull(httpContext, nameof(httpContext));

            try
            {
                await next(httpContext);
            }
            catch(Cydetra.Enforcer.PAP.PolicyCompilationException)
            {
                // Only the status code is set; no body is written and the exception is not
                // rethrown.
                httpContext.Response.StatusCode = 599;
            }
        }
    }
}
