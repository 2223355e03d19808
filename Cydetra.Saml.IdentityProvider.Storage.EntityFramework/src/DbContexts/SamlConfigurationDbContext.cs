using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts
{
    /// <summary>
    /// Context holding the SAML service providers.
    /// </summary>
    public class SamlConfigurationDbContext : DbContext
    {
        public SamlConfigurationDbContext(DbContextOptions<SamlConfigurationDbContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Not read by this context's model.
        /// </summary>
        public SamlConfigurationStoreOptions StoreOptions { get; set; } = new SamlConfigurationStoreOptions();

        public DbSet<ServiceProvider> ServiceProviders { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The same tables can be added to a context shared with the identity server. Change
            // them only in the extension so both stay alike.
            modelBuilder.ConfigureServiceProviderContext();
            base.OnModelCreating(modelBuilder);
        }
    }
}
