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

    public static void InterceptXForwardedPrefix(this IApplicationBuilder applicationBuilder)
    {
        applicationBuilder.UseMiddleware<XForwardedPrefixMiddleware>();
    }

    /// <summary>
    /// The configurer is run once here, so the options are fixed for the life of the middleware.
    /// </summary>
    public static void UseContentSecurityPolicy(this IApplicationBuilder applicationBuilder,
        Action<IFluentCspHeaderOptions> configurer)
    {
        var options = new ContentSecurityPolicyOptions();
        // Options must be filled in before the middleware is registered, since they are handed to
        // it as a constructor argument.
        configurer(options);
        applicationBuilder.UseMiddleware<ContentSecurityPolicyMiddleware>(options);
    }
}
