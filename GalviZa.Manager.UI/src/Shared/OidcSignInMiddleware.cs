using Microsoft.AspNetCore.Http;

namespace GalviZa.Shared.Middleware;

/// <summary>
/// Sits between routing and authentication (InterceptSignInOidc) on the way to the OpenID Connect
/// sign-in callback. Its callers name no work beyond handing the request on, so it only does that.
/// </summary>
public class OidcSignInMiddleware : IMiddleware
{
    public Task InvokeAsync(HttpContext context, RequestDelegate next) => next(context);
}
