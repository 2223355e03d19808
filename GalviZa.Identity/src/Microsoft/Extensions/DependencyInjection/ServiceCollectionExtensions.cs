using System;
using System.Runtime.CompilerServices;
using GalviZa.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    ///     Dependency injection registrations for the GalviZa identity system.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        ///     Registers the GalviZa user and role stores and the database context.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="builder">The database context options configuration.</param>
        public static IdentityBuilder AddGalviZaAdminUiConfiguration(this IServiceCollection services, Action<DbContextOptionsBuilder> builder)
        {
            // AddIdentity is given the concrete user and role types here, so builder.UserType and
            // builder.RoleType read later by AddGalviZaUserClaimsPrincipalFactory are
            // GalviZaUser and GalviZaRole.
            var identityBuilder = services.AddIdentity<GalviZaUser, GalviZaRole>()
               .AddUserStore<GalviZaUserStore>()
               .AddRoleStore<GalviZaRoleStore>();

            // The stores take GalviZaDbContext by constructor, so it has to be registered
            // here or the stores cannot be resolved.
            services.AddDbContext<GalviZaDbContext>(builder);

            return identityBuilder;
        }

        /// <summary>
        /// GalviZa has replaced the token service so we need to provide our own claims principal factory for creating the ID Token for the token endpoint.
        /// </summary>
        /// <param name="builder">The Identity Builder.</param>
        public static IdentityBuilder AddGalviZaUserClaimsPrincipalFactory(this IdentityBuilder builder)
        {
            var claimsPrincipalFactoryIntf = typeof(IUserClaimsPrincipalFactory<>);
            // The interface is closed over the builder's user type, so the factory is resolved for
            // whatever user type AddIdentity registered.
            claimsPrincipalFactoryIntf = claimsPrincipalFactoryIntf.MakeGenericType(builder.UserType);
            var claimsPrincipalFactoryImpl = typeof(GalviZaUserClaimsPrincipalFactory<,>);
            claimsPrincipalFactoryImpl = claimsPrincipalFactoryImpl.MakeGenericType(builder.UserType, builder.RoleType);
            // Registered as scoped to match the scoped UserManager and RoleManager it depends on;
            // an earlier registration of the same interface stays in the collection, but resolving
            // one instance returns the last one added.
            builder.Services.AddScoped(
                claimsPrincipalFactoryIntf,
                claimsPrincipalFactoryImpl);

            return builder;
        }
    }
}
