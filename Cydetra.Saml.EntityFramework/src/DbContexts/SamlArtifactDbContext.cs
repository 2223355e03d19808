using Cydetra.Saml.EntityFramework.Entities;
using Cydetra.Saml.EntityFramework.Options;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.Saml.EntityFramework.DbContexts
{
    /// <summary>
    /// Context holding SAML artifacts until they are resolved.
    /// </summary>
    public class SamlArtifactDbContext : DbContext
    {
        public SamlArtifactDbContext(DbContextOptions<SamlArtifactDbContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Not read by this context's model.
        /// </summary>
        public SamlArtifactStoreOptions StoreOptions { get; set; } = new SamlArtifactStoreOptions();

        public DbSet<SamlArtifact> SamlArtifacts { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SamlArtifact>(artifact =>
            {
                artifact.ToTable("SamlArtifacts");
                // The artifact string is the key, at most 200 characters, so one artifact resolves
                // to at most one message.
                artifact.HasKey(x => x.Key);
                artifact.Property(x => x.Key).HasMaxLength(200);
                artifact.Property(x => x.EntityId).HasMaxLength(200).IsRequired();
                artifact.Property(x => x.MessageType).HasMaxLength(50).IsRequired();
                // Message has no maximum length.
                artifact.Property(x => x.Message).IsRequired();
                // Expired artifacts are found by this column.
                artifact.HasIndex(x => x.Expiration);
            });
            base.OnModelCreating(modelBuilder);
        }
    }
}
