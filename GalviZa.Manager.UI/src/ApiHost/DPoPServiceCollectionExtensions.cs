/*
 * Registers the services that DPoP proof checking depends on, and adds a post-configuration of
 * JwtBearer options for one authentication scheme. The overload that takes a delegate first binds
 * DPoP options under that scheme's name, then makes the same registrations.
 */
using System;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace ApiHost;

static class DPoPServiceCollectionExtensions
{
    public static IServiceCollection ConfigureDPoPTokensForScheme(this IServiceCollection services, string scheme)
    {
        services.AddOptions<DPoPOptions>();

        services.AddTransient<DPoPJwtBearerEvents>();
        services.AddTransient<IDPoPProofValidator, DPoPProofValidator>();
        services.AddDistributedMemoryCache();
        services.AddTransient<IReplayCache, DefaultReplayCache>();
        services.AddTransient<Microsoft.IdentityModel.JsonWebTokens.JsonWebTokenHandler>();

        services.AddSingleton<IPostConfigureOptions<JwtBearerOptions>>(new ConfigureJwtBearerOptions(scheme));

        return services;
    }

    public static IServiceCollection ConfigureDPoPTokensForScheme(this IServiceCollection services, string scheme, Action<DPoPOptions> configure)
    {
        // The options are named after the scheme, so these settings reach only code that asks for
        // the DPoPOptions instance by that name.
        services.Configure(scheme, configure);
        return services.ConfigureDPoPTokensForScheme(scheme);
    }
}
