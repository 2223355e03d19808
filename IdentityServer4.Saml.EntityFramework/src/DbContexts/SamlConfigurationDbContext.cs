namespace IdentityServer4.Saml.EntityFramework.DbContexts
{
    using System.Threading.Tasks;
    using IdentityServer4.Saml.EntityFramework.Entities;
    using IdentityServer4.Saml.EntityFramework.Extensions;
    using IdentityServer4.Saml.EntityFramework.Interfaces;
    using Microsoft.EntityFrameworkCore;

    /// <summary>
    /// Configuration for the saml db context
    /// </summary>
    public class SamlConfigurationDbContext : DbContext, ISamlConfigurationDbContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SamlConfigurationDbContext" /> class
        /// </summary>
        /// <param name="options">The options</param>
        public SamlConfigurationDbContext(DbContextOptions<SamlConfigurationDbContext> options)
            : base(options)
        {
        }

        /// <inheritdoc />
        public DbSet<ServiceProvider> ServiceProviders { get; set; }

        /// <inheritdoc />
        public Task<int> SaveChangesAsync()
        {
            // Exposes the parameterless overload the interface asks for, so callers that only hold
            // the interface can save.
            return base.SaveChangesAsync();
        }

        /// <inheritdoc />
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Applies the SAML table mappings first, then lets the base class run its own model
            // setup.
            modelBuilder.ConfigureServiceProviderContext();
            base.OnModelCreating(modelBuilder);
        }
    }
}
