using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.WsFederation.EntityFramework.DbContexts
{
    /// <summary>
    /// Context holding the WS-Federation relying parties.
    /// </summary>
    public class WsFederationConfigurationDbContext : DbContext
    {
        /// <summary>
        /// The typed options bind configuration to this context type when several contexts are
        /// registered.
        /// </summary>
        public WsFederationConfigurationDbContext(DbContextOptions<WsFederationConfigurationDbContext> options)
            : base(options)
        {
        }

        public DbSet<RelyingParty> RelyingParties { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The same extension a shared context calls, so both contexts get identical table
            // mappings.
            modelBuilder.ConfigureRelyingPartyContext();
            base.OnModelCreating(modelBuilder);
        }
    }
}
