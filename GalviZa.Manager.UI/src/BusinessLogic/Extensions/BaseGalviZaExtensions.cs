/*
 * Registers the identity database context and an SSO store factory for dependency injection, with
 * the database provider taken from the admin UI configuration.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.BusinessLogic.Extensions;

public static class BaseGalviZaExtensions
{
    internal static IServiceCollection AddIdentityDatabase(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        // The options action comes from the configured provider and a connection factory callback;
        // both the context and its options are scoped, so each request scope gets its own
        // instance.
        services.AddDbContext<GalviZaDbContext>(
            ConfigureDbContext.ConfigureDbContextConnection(configuration.DbProvider,
                factory => factory.CreateIdentityConnection(false)), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        // Registered as scoped, the same lifetime as the database context.
        services.AddScoped<Cydetra.CustomIdentity.Interfaces.ISSOStoreFactory, SSOStoreFactory>();

        return services;
    }
}
