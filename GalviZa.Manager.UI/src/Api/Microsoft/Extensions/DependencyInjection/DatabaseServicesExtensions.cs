/*
 * Registers the database services for one of two identity server libraries, chosen by the
 * TargetIdentityServer4 flag in the passed configuration. Each branch registers the same set: a
 * DTO mapper, an all-configuration context, the library's store option singletons, its
 * configuration and persisted-grant contexts, an extended configuration context and a
 * configuration repository. The caller supplies two builder callbacks, one for configuration data
 * and one for operational data.
 */
namespace Microsoft.Extensions.DependencyInjection
{
    using System;
    using GalviZa.Manager.Api.Mappers;
    using GalviZa.Manager.Api.Mappers.IdentityServerMappers;
    using GalviZa.Manager.Api.Policy;
    using GalviZa.Manager.BusinessLogic.Configuration;
    using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
    using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
    using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.DependencyInjection;

    public static class DatabaseServicesExtensions
    {
        public static IServiceCollection AddDatabaseServices(
            this IServiceCollection services,
            AdminUIConfiguration auiOptions,
            Action<DbContextOptionsBuilder> configurationbuilder,
            Action<DbContextOptionsBuilder> operationalbuilder)
        {
            // When the flag is false, every Duende type is registered instead, so exactly one
            // library's types are ever in the container.
            if (auiOptions.TargetIdentityServer4)
            {
                services.AddScoped<IDtoMappers, IdentityServerDtoMappers>();

                // The context and its options are both scoped, so each scope gets its own context
                // instance.
                services.AddDbContext<IdentityServerAllConfigurationDbContext>(configurationbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

                // The container builds these option types itself, so they carry their
                // constructors' default values for the store contexts to use.
                services.AddSingleton<global::IdentityServer4.EntityFramework.Options.OperationalStoreOptions>();
                services.AddSingleton<global::IdentityServer4.EntityFramework.Options.ConfigurationStoreOptions>();

                services.AddDbContext<global::IdentityServer4.EntityFramework.DbContexts.ConfigurationDbContext>(configurationbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                // Only the persisted-grant context uses the operational builder, so grant data can
                // be placed apart from configuration data.
                services.AddDbContext<global::IdentityServer4.EntityFramework.DbContexts.PersistedGrantDbContext>(operationalbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

                services.AddDbContext<IdentityServerExtendedConfigurationDbContext>(configurationbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                services.AddScoped<IAdminUIConfigurationRepository, IdentityServerAdminUIConfigurationRepository>();
            }
            else
            {
                services.AddScoped<IDtoMappers, DuendeDtoMappers>();

                services.AddDbContext<DuendeAllConfigurationDbContext>(configurationbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

                services.AddSingleton<global::Duende.IdentityServer.EntityFramework.Options.ConfigurationStoreOptions>();
                services.AddSingleton<global::Duende.IdentityServer.EntityFramework.Options.OperationalStoreOptions>();

                services.AddDbContext<global::Duende.IdentityServer.EntityFramework.DbContexts.ConfigurationDbContext>(configurationbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                services.AddDbContext<global::Duende.IdentityServer.EntityFramework.DbContexts.PersistedGrantDbContext>(operationalbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

                services.AddDbContext<DuendeExtendedConfigurationDbContext>(configurationbuilder, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                services.AddScoped<IAdminUIConfigurationRepository, DuendeAdminUIConfigurationRepository>();
            }
            // Returning the collection lets the caller chain more registrations.
            return services;
        }
    }
}
