/*
 * Registers the Duende IdentityServer data layer for the admin UI: store options built from the
 * admin configuration, DTO mappers, four EF Core contexts and a configuration repository. The
 * caller supplies two option callbacks, one applied to the three configuration contexts and one to
 * the persisted-grant context, so the two kinds of store can target different databases.
 */
using System;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Mappers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Duende.IdentityServer.EntityFramework.Options;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Repository;
using Duende.IdentityServer.EntityFramework.DbContexts;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DatabaseServicesExtensions
    {
        public static IServiceCollection AddDatabaseServices(this IServiceCollection services, IAdminUIConfiguration configuration,
            Action<IServiceProvider, DbContextOptionsBuilder> configurationBuilder, Action<IServiceProvider, DbContextOptionsBuilder> operationalBuilder)
        {
            var options = new DuendeStoreOptionsFactory(configuration);
            services.AddSingleton<IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>>(options);

			// Each options object is built once, during registration, and the same instance is
			// shared for the container's lifetime.
			services.AddSingleton<OperationalStoreOptions>(options.CreateOperationalStoreOptions());
			services.AddSingleton<ConfigurationStoreOptions>(options.CreateConfigurationStoreOptions());

			services.AddScoped<IDtoMappers, DuendeDtoMappers>();
            services.AddDbContext<DuendeAllConfigurationDbContext>(configurationBuilder);
            services.AddDbContext<ConfigurationDbContext>(configurationBuilder);
            services.AddDbContext<PersistedGrantDbContext>(operationalBuilder);
            services.AddDbContext<DuendeExtendedConfigurationDbContext>(configurationBuilder);
            // The repository is bound to DuendeExtendedConfigurationDbContext, so it resolves the
            // context registered just above, which uses the configuration callback.
            services.AddScoped<IAdminUIConfigurationRepository, AdminUIConfigurationRepository<DuendeExtendedConfigurationDbContext>>();
            return services;
        }
    }
}
