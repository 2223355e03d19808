/*
 * Registers and implements a middleware that runs the rest of the pipeline and turns a
 * PolicyCompilationException raised anywhere downstream into a response with status code 599.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PAP;

namespace GalviZa.Manager.Api.Authorization;

public static class EnforcerMiddleware
{
   public static IApplicationBuilder UseEnforcerExceptionMiddleware(this IApplicationBuilder builder)
   {
      return builder.UseMiddleware<EnforcerExceptionMiddleware>();
   }
}

public class EnforcerExceptionMiddleware
{
   private readonly RequestDelegate next;

   public EnforcerExceptionMiddleware(RequestDelegate next)
   {
      ArgumentNullException.ThrowIfNull(next);

      this.next = next;
   }

   public async Task Invoke(HttpContext httpContext)
   {
      ArgumentNullException.ThrowIfNull(httpContext);

      try
      {
         await next(httpContext);
      }
      catch (PolicyCompilationException)
      {
         // The exception is swallowed rather than rethrown; other exception types propagate
         // unchanged.
         httpContext.Response.StatusCode = 599;
      }
   }
}
