// Stand-in for the identity server's EF Core DbContexts and their interfaces (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
using Microsoft.EntityFrameworkCore;
#if IS4
using IdentityServer4.EntityFramework.Entities;
using IdentityServer4.EntityFramework.Extensions;
using IdentityServer4.EntityFramework.Interfaces;
using IdentityServer4.EntityFramework.Options;
#else
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Interfaces;
using Duende.IdentityServer.EntityFramework.Options;
#endif

#if IS4
namespace IdentityServer4.EntityFramework.Interfaces
#else
namespace Duende.IdentityServer.EntityFramework.Interfaces
#endif
{
    public interface IPersistedGrantDbContext
    {
        DbSet<PersistedGrant> PersistedGrants { get; set; }
#if !IS4
        DbSet<ServerSideSession> ServerSideSessions { get; set; }
#endif
    }
}

#if IS4
namespace IdentityServer4.EntityFramework.DbContexts
#else
namespace Duende.IdentityServer.EntityFramework.DbContexts
#endif
{
    /// <summary>The configuration store: clients, resources, scopes (and identity providers).</summary>
    public class ConfigurationDbContext : DbContext
    {
        private readonly ConfigurationStoreOptions storeOptions;

        public ConfigurationDbContext(DbContextOptions options) : this(options, null)
        {
        }

        public ConfigurationDbContext(DbContextOptions options, ConfigurationStoreOptions storeOptions) : base(options)
        {
            this.storeOptions = storeOptions ?? new ConfigurationStoreOptions();
        }

        public DbSet<Client> Clients { get; set; }
        public DbSet<IdentityResource> IdentityResources { get; set; }
        public DbSet<ApiResource> ApiResources { get; set; }
        public DbSet<ApiScope> ApiScopes { get; set; }
#if !IS4
        public DbSet<IdentityProvider> IdentityProviders { get; set; }
#endif

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ConfigureClientContext(storeOptions);
            modelBuilder.ConfigureResourcesContext(storeOptions);
#if !IS4
            modelBuilder.ConfigureIdentityProviderContext(storeOptions);
#endif
            base.OnModelCreating(modelBuilder);
        }
    }

    /// <summary>The operational store: persisted grants (and keys, server-side sessions).</summary>
    public class PersistedGrantDbContext : DbContext, IPersistedGrantDbContext
    {
        private readonly OperationalStoreOptions storeOptions;

        public PersistedGrantDbContext(DbContextOptions options) : this(options, null)
        {
        }

        public PersistedGrantDbContext(DbContextOptions options, OperationalStoreOptions storeOptions) : base(options)
        {
            this.storeOptions = storeOptions ?? new OperationalStoreOptions();
        }

        public DbSet<PersistedGrant> PersistedGrants { get; set; }
#if !IS4
        public DbSet<Key> Keys { get; set; }
        public DbSet<ServerSideSession> ServerSideSessions { get; set; }
#endif

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ConfigurePersistedGrantContext(storeOptions);
            base.OnModelCreating(modelBuilder);
        }
    }
}
