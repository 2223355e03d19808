/*
 * Builds a new scheme context on each call from one options object held for the factory's
 * lifetime, so a long-lived caller can open a short-lived context per operation instead of sharing
 * one. Because TContext is covariant, a factory of a derived context can be used where a factory
 * of its base context is expected.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.DynamicAuthenticationProviders.EntityFramework
{
    public interface IDbContextFactory<out TContext>
        where TContext : DbContext
    {
        TContext CreateContext();
    }

    public class AuthenticationSchemeDbContextFactory : AuthenticationSchemeDbContextFactory<SerializedDynamicAuthenticationScheme>
    {
        public AuthenticationSchemeDbContextFactory(DbContextOptions<AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>> options)
            : base(options)
        {
        }
    }

    public class AuthenticationSchemeDbContextFactory<TScheme> : IDbContextFactory<AuthenticationSchemeDbContext<TScheme>>
        where TScheme : SerializedDynamicAuthenticationScheme
    {
        private readonly DbContextOptions<AuthenticationSchemeDbContext<TScheme>> options;

        public AuthenticationSchemeDbContextFactory(DbContextOptions<AuthenticationSchemeDbContext<TScheme>> options)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <inheritdoc />
        public AuthenticationSchemeDbContext<TScheme> CreateContext()
        {
            // The caller owns the returned context and must dispose it.
            return new AuthenticationSchemeDbContext<TScheme>(this.options);
        }
    }
}
