/*
 * Registers the Entity Framework backed SAML configuration store on an IdentityServer builder. It
 * builds the store options and hands their DbContext setup to AddDbContext. It then registers the
 * context interface and the service provider store as scoped services, so each scope gets its own
 * store over a scoped context.
 */
using System;
using System.Runtime.CompilerServices;
using IdentityServer4.Saml.EntityFramework.DbContexts;
using IdentityServer4.Saml.EntityFramework.Interfaces;
using IdentityServer4.Saml.EntityFramework.Options;
using IdentityServer4.Saml.EntityFramework.Stores;
using IdentityServer4.Saml.Stores.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ServiceLifetime = Microsoft.Extensions.DependencyInjection.ServiceLifetime;

namespace IdentityServer4.Saml.EntityFramework.Extensions
{
    public static class IdentityServerBuilderExtensions
    {
        public static IIdentityServerBuilder AddSamlConfigurationStore(this IIdentityServerBuilder builder,
            Action<SamlConfigurationStoreOptions> storeOptionsAction = null)
        {
            var options = new SamlConfigurationStoreOptions();
            if (null != storeOptionsAction)
            {
                storeOptionsAction(options);
            }

            builder.Services.AddSingleton(options);

            // The ConfigureDbContext delegate is read at this point, so changing it on the
            // registered options object afterwards does not change how the context is built.
            builder.Services.AddDbContext<SamlConfigurationDbContext>(options.ConfigureDbContext, contextLifetime: ServiceLifetime.Scoped);

            builder.Services.AddScoped<ISamlConfigurationDbContext, SamlConfigurationDbContext>();
            builder.Services.AddScoped<IServiceProviderStore, ServiceProviderStore>();
         
            return builder;
        }
    }
}
