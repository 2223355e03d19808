/*
 * Persists and loads dynamic authentication schemes through EF Core, creating and disposing a
 * separate context for every operation. Writes turn a scheme into its serialized row using the
 * configured JSON settings. Reads fetch rows without change tracking and pass each one to the
 * inherited Map to rebuild a scheme. A row that fails to map is logged and left out instead of
 * failing the whole read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Cydetra.DynamicAuthenticationProviders.EntityFramework.Stores
{
    /// <summary>
    /// An authentication scheme store which stores schemes in Entity Framework
    /// </summary>
    public class AuthenticationSchemeStore : BaseAuthenticationSchemeStore
    {
        private readonly IDbContextFactory<AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>> contextFactory;
        private readonly DynamicAuthenticationSchemeOptions options;
        private readonly ILogger<AuthenticationSchemeStore> logger;

        public AuthenticationSchemeStore(
            IDbContextFactory<AuthenticationSchemeDbContext<SerializedDynamicAuthenticationScheme>> contextFactory,
            IOptions<DynamicAuthenticationSchemeOptions> options,
            ILogger<AuthenticationSchemeStore> logger)
            : base(options)
        {
            this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
            // Keeps the unwrapped options so the JSON serializer settings are at hand on every
            // write.
            this.options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override async Task AddScheme(DynamicAuthenticationScheme scheme)
        {
            // Because the store is registered as a singleton, a fresh context per call keeps one
            // context from being shared across concurrent requests.
            using var context = this.contextFactory.CreateContext();
            await context.Schemes.AddAsync(new SerializedDynamicAuthenticationScheme(scheme, this.options.SerializerSettings));
            // Name is the key, so adding a name that is already stored makes this save throw
            // instead of replacing the existing row.
            await context.SaveChangesAsync();
        }

        public override async Task<DynamicAuthenticationScheme?> GetScheme(string scheme)
        {
            using var context = this.contextFactory.CreateContext();
            // The rows are only read, so no tracking is needed, and because Name is the key at
            // most one row can match.
            var serialized = await context.Schemes.AsNoTracking().FirstOrDefaultAsync(x => x.Name == scheme);
            if (serialized is null)
            {
                return null;
            }

            DynamicAuthenticationScheme? result = null;
            // Any exception from Map is logged and the caller gets null, which is the same result
            // as for a name that is not stored.
            try
            {
                result = this.Map(serialized.Name, serialized.DisplayName, serialized.HandlerType, serialized.Options);
            }
            catch (Exception e)
            {
                this.logger.LogError(e, $"Unable to load scheme '{serialized.Name}'");
            }

            return result;
        }

        public override async Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes()
        {
            using var context = this.contextFactory.CreateContext();
            var serialized = await context.Schemes.AsNoTracking().ToListAsync();
            var result = new List<DynamicAuthenticationScheme>();
            foreach (var serializedDynamicAuthenticationScheme in serialized)
            {
                // Each row is mapped on its own, so a failing row is logged and skipped; with
                // three rows and one failure, two schemes are returned.
                try
                {
                    var scheme = this.Map(
                        serializedDynamicAuthenticationScheme.Name,
                        serializedDynamicAuthenticationScheme.DisplayName,
                        serializedDynamicAuthenticationScheme.HandlerType,
                        serializedDynamicAuthenticationScheme.Options);
                    result.Add(scheme);
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, $"Unable to load scheme '{serializedDynamicAuthenticationScheme.Name}'");
                }
            }

            return result;
        }
    }
}
