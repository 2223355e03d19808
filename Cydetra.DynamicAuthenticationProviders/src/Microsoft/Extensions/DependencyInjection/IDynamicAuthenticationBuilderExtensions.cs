/*
 * Registers the EF Core scheme store with dependency injection. The caller's callback configures
 * the context options once. Those options, the context factory and the store are then all added as
 * singletons, so one store instance opens a new context per call. Returns the builder for
 * chaining.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Cydetra.DynamicAuthenticationProviders.EntityFramework;
using Cydetra.DynamicAuthenticationProviders.EntityFramework.Stores;
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class IDynamicAuthenticationBuilderExtensions
    {
        public static IDynamicAuthenticationBuilder AddEntityFrameworkStore(
            this IDynamicAuthenticationBuilder builder,
            Action<DbContextOptionsBuilder<AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>>> optionsBuilder)
        {
            var opts = new DbContextOptionsBuilder<AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>>();
            // Runs the callback immediately, so the options are fixed before anything is
            // registered.
            optionsBuilder(opts);

            // Registered under its closed generic options type, which is the type the factory's
            // constructor asks for.
            builder.Services.AddSingleton(opts.Options);
            builder.Services.AddSingleton<Cydetra.DynamicAuthenticationProviders.EntityFramework.IDbContextFactory<AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>>, AuthenticationSchemeDbContextFactory>();
            builder.Services.AddSingleton<IAuthenticationSchemeStore, AuthenticationSchemeStore>();

            return builder;
        }
    }
}
