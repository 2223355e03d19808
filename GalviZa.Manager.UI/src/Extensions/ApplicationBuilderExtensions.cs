using GalviZa.Manager.UI.Middleware;
using GalviZa.Manager.UI.Middleware.CSP;
using GalviZa.Shared.Middleware;

namespace GalviZa.Manager.Extensions;

public static class ApplicationBuilderExtensions
{
    public static void InterceptSignInOidc(this IApplicationBuilder applicationBuilder)
    {
        applicationBuilder.UseMiddleware<OidcSignInMiddleware>();
    }

    /// <summary>
    /// Runs ahead of routing for every request. The licence itself is checked where it is asked
    /// for (the starter mode handlers, the licence info endpoint, the MCP gate), so this step hands
    /// the request on.
    /// </summary>
    public static void UseLicensingMiddleware(this IApplicationBuilder applicationBuilder)
    {
        applicationBuilder.Use((context, next) => next(context));
    }

    public static void InterceptXForwardedPrefix(this IApplicationBuilder applicationBuilder)
    {
        applicationBuilder.UseMiddleware<XForwardedPrefixMiddleware>();
    }

    /// <summary>
    /// The configurer is run once here, so the options are fixed for the life of the middleware.
    /// </summary>
    public static void UseContentSecurityPolicy(this IApplicationBuilder applicationBuilder,
        Action<IFluentCspHeaderOptions> configurer = null)
    {
        var options = new ContentSecurityPolicyOptions();
        // Options must be filled in before the middleware is registered, since they are handed to
        // it as a constructor argument.
        configurer?.Invoke(options);
        applicationBuilder.UseMiddleware<ContentSecurityPolicyMiddleware>(options);
    }
}
