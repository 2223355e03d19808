using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// Extension methods for adding Saml middleware to an identity server
/// </summary>
public static class IdentityServerSamlApplicationBuilderExtensions
{
    /// <summary>
    /// Adds identity server SAML plugin middleware to the pipeline. Plugin(s) are not initialized without calling this.
    /// </summary>
    public static IApplicationBuilder UseIdentityServerSamlPlugin(this IApplicationBuilder app)
    {
        // Validation runs before the middleware is added, so a misconfiguration fails at startup
        // instead of on the first request.
        app.Validate();
        app.UseMiddleware<IdentityServerSamlMiddleware>();

        return app;
    }

    internal static void Validate(this IApplicationBuilder app)
    {
        // Validation is optional. When no validator is registered, startup continues without any
        // checks.
        if (app.ApplicationServices.GetService(typeof(ISamlStartupValidator)) is not ISamlStartupValidator validator)
        {
            return;
        }

        // Sync over async is somewhat unavoidable unfortunately since the configure method is sync
        validator.Validate(app.ApplicationServices).GetAwaiter().GetResult();
    }
}
