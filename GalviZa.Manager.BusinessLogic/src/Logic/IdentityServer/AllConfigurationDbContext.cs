using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Extensions;
using Duende.IdentityServer.EntityFramework.Options;
using IdentityServer4.Saml.EntityFramework.Entities;
using IdentityServer4.Saml.EntityFramework.Extensions;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Extensions;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    /// <summary>
    /// Represents a configuration context that combines auxiliary resource-related entity sets from both 
    /// the Duende IdentityServer.EntityFramework and extensions.EntityFramework packages.
    /// </summary>
    /// <remarks>
    /// This <see cref="DbContext"/> integrates additional configuration entities that are typically defined 
    /// in the IdentityServer4 and extended resource stores, such as Relying Parties and Service Providers, 
    /// along with the standard client and resource definitions. 
    /// 
    /// It should be used when both sets of resource-related configuration must be managed within a single 
    /// database context.
    /// </remarks>
    public class AllConfigurationDbContext : ExtendedConfigurationDbContext
    {
        /// <summary>
        /// Kept because OnModelCreating needs the store options for the client and resource
        /// configuration. The same object is also passed to the base constructor.
        /// </summary>
        private readonly ConfigurationStoreOptions storeOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllConfigurationDbContext"/> class.
        /// </summary>
        /// <param name="options">The <see cref="DbContextOptions"/> object that configures the database context on construction.</param>
        /// <param name="storeOptions">The <see cref="ConfigurationStoreOptions"/> object that configures the store.</param>
        public AllConfigurationDbContext(DbContextOptions<ExtendedConfigurationDbContext> options, ConfigurationStoreOptions storeOptions)
            : base(options, storeOptions)
        {
            // This must be assigned here: EF Core builds the model after construction, and
            // OnModelCreating then reads this field.
            this.storeOptions = storeOptions;
        }
        
        /// <summary>
        /// Represents the set of clients configured for authentication and authorization within the identity provider.
        /// </summary>
        public DbSet<Client> Clients { get; set; }
        /// <summary>
        /// Represents the set of identity resources configured in the database context.
        /// </summary>
        public DbSet<IdentityResource> IdentityResources { get; set; }
        /// <summary>
        /// Represents a collection of API resources within the context.
        /// </summary>
        public DbSet<ApiResource> ApiResources { get; set; }
        /// <summary>
        /// Represents the set of API scopes available in the database context.
        /// </summary>
        public DbSet<ApiScope> ApiScopes { get; set; }
        /// <summary>
        /// Represents the collection of service providers configured on the Identity Provider.
        /// </summary>
        public DbSet<ServiceProvider> ServiceProviders { get; set; }
        /// <summary>
        /// Represents a collection of relying parties configured in the application.
        /// </summary>
        public DbSet<RelyingParty> RelyingParties { get; set; }

        /// <summary>
        /// Configures the model that was discovered by convention from the entity types exposed in DbSet&lt;TEntity&gt; properties on your derived context.
        /// </summary>
        /// <param name="modelBuilder">The builder being used to construct the model for this context. Databases (and other extensions) typically define extension methods on this object that allow you to configure aspects of the model that are specific to a given database.</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The client and resource configuration take the store options, so their table names
            // and schemas follow those options. The relying-party and service-provider
            // configuration below take none.
            modelBuilder.ConfigureClientContext(storeOptions);
            modelBuilder.ConfigureResourcesContext(storeOptions);
            modelBuilder.ConfigureRelyingPartyContext();
            modelBuilder.ConfigureServiceProviderContext();
            
            // The base configuration runs last, so its fluent settings win for any entity that is
            // configured both here and in the base.
            base.OnModelCreating(modelBuilder);
        }
    }
}
