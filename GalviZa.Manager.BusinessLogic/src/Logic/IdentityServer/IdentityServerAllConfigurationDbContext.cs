/*
 * Builds the Entity Framework Core model for a configuration store that keeps OpenID Connect
 * clients, identity resources, API resources and scopes in one context, alongside SAML service
 * providers, WS-Federation relying parties and identity provider schemes. The constructor keeps
 * the store options so that OnModelCreating can pass them to the client and resource mappings. EF
 * Core calls OnModelCreating when the model is first needed, which is after the constructor has
 * run.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
    using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
    using IdentityServer4.EntityFramework.DbContexts;
    using IdentityServer4.EntityFramework.Entities;
    using IdentityServer4.EntityFramework.Extensions;
    using IdentityServer4.EntityFramework.Options;
    using Microsoft.EntityFrameworkCore;
    using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
    using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
    using Cydetra.WsFederation.EntityFramework.Entities;
    using Cydetra.WsFederation.EntityFramework.Extensions;

    public class IdentityServerAllConfigurationDbContext : IdentityServerExtendedConfigurationDbContext
    {
        /// <summary>Initializes a new instance of the <see cref="T:Microsoft.EntityFrameworkCore.DbContext" /> class using the specified options.</summary>
        /// <param name="options">The options for this context.</param>
        public IdentityServerAllConfigurationDbContext(DbContextOptions<IdentityServerExtendedConfigurationDbContext> options,
            ConfigurationStoreOptions storeOptions) : base(options, storeOptions)
        {
            this.storeOptions = storeOptions;
        }

        public DbSet<Client> Clients { get; set; }

        public DbSet<IdentityResource> IdentityResources { get; set; }
        
        public DbSet<ApiResource> ApiResources { get; set; }

        public DbSet<ApiScope> ApiScopes { get; set; }

        public DbSet<ServiceProvider> ServiceProviders { get; set; }

        public DbSet<RelyingParty> RelyingParties { get; set; }

        public DbSet<CydetraIdentityProviderEntity> Schemes { get; set; }
        
        private readonly ConfigurationStoreOptions storeOptions;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The store options carry the table and schema settings that the client and resource
            // mappings read. The relying party, service provider and scheme mappings take no
            // options.
            modelBuilder.ConfigureClientContext(this.storeOptions);
            modelBuilder.ConfigureResourcesContext(this.storeOptions);
            modelBuilder.ConfigureRelyingPartyContext();
            modelBuilder.ConfigureServiceProviderContext();
            modelBuilder.ConfigureCydetraIdentityProviderContext();
            // The base mapping runs last, after every mapping above has been applied to the same
            // builder.
            base.OnModelCreating(modelBuilder);
        }
    }
}
