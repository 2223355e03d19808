using Cydetra.WsFederation.EntityFramework.Entities;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.WsFederation.EntityFramework.Extensions
{
    /// <summary>
    /// Adds the relying party tables to a model, so they can live in their own context or in a
    /// context shared with the identity server configuration.
    /// </summary>
    public static class ModelBuilderExtensions
    {
        public static void ConfigureRelyingPartyContext(this ModelBuilder modelBuilder)
        {
            // Deleting a relying party deletes its claim mappings.
            modelBuilder.Entity<RelyingParty>(relyingParty =>
            {
                relyingParty.ToTable("RelyingParties");
                relyingParty.HasKey(x => x.Id);
                // One relying party per realm.
                relyingParty.Property(x => x.Realm).HasMaxLength(200).IsRequired();
                relyingParty.HasIndex(x => x.Realm).IsUnique();
                relyingParty.Property(x => x.TokenType).HasMaxLength(200);
                relyingParty.Property(x => x.SignatureAlgorithm).HasMaxLength(200);
                relyingParty.Property(x => x.DigestAlgorithm).HasMaxLength(200);
                relyingParty.Property(x => x.SamlNameIdentifierFormat).HasMaxLength(200);
                relyingParty.HasMany(x => x.ClaimMapping).WithOne(x => x.RelyingParty)
                    .IsRequired().OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<WsFederationClaimMap>(claimMap =>
            {
                claimMap.ToTable("RelyingPartyClaimMappings");
                claimMap.HasKey(x => x.Id);
                claimMap.Property(x => x.OriginalClaimType).HasMaxLength(250).IsRequired();
                claimMap.Property(x => x.NewClaimType).HasMaxLength(250).IsRequired();
            });
        }
    }
}
