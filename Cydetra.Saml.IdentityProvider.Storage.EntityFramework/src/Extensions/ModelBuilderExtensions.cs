using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions
{
    /// <summary>
    /// Adds the service provider tables to a model, so they can live in their own context or in a
    /// context shared with the identity server configuration.
    /// </summary>
    public static class ModelBuilderExtensions
    {
        /// <summary>
        /// Call this from OnModelCreating of any context that holds the service provider tables.
        /// The table names are fixed.
        /// </summary>
        public static void ConfigureServiceProviderContext(this ModelBuilder modelBuilder)
        {
            // Deleting a provider deletes its certificates, endpoints and claim mappings.
            modelBuilder.Entity<ServiceProvider>(serviceProvider =>
            {
                serviceProvider.ToTable("ServiceProviders");
                serviceProvider.HasKey(x => x.Id);
                // One provider per entity id.
                serviceProvider.Property(x => x.EntityId).HasMaxLength(200).IsRequired();
                serviceProvider.HasIndex(x => x.EntityId).IsUnique();
                serviceProvider.Property(x => x.NameIdentifierFormat).HasMaxLength(200);
                serviceProvider.Property(x => x.ArtifactDeliveryBindingType).HasMaxLength(200);
                // Required: a child row cannot exist without its provider, and it is deleted with
                // the provider.
                serviceProvider.HasMany(x => x.SigningCertificates).WithOne(x => x.ServiceProvider)
                    .IsRequired().OnDelete(DeleteBehavior.Cascade);
                serviceProvider.HasMany(x => x.SingleLogoutServices).WithOne(x => x.ServiceProvider)
                    .IsRequired().OnDelete(DeleteBehavior.Cascade);
                serviceProvider.HasMany(x => x.AssertionConsumerServices).WithOne(x => x.ServiceProvider)
                    .IsRequired().OnDelete(DeleteBehavior.Cascade);
                serviceProvider.HasMany(x => x.ArtifactResolutionServices).WithOne(x => x.ServiceProvider)
                    .IsRequired().OnDelete(DeleteBehavior.Cascade);
                serviceProvider.HasMany(x => x.ClaimsMapping).WithOne(x => x.ServiceProvider)
                    .IsRequired().OnDelete(DeleteBehavior.Cascade);
            });

            // Each endpoint kind is its own entity with its own table; Service is no entity.
            ConfigureService<SingleLogoutService>(modelBuilder, "ServiceProviderSingleLogoutServices");
            ConfigureService<AssertionConsumerService>(modelBuilder, "ServiceProviderAssertionConsumerServices");
            ConfigureService<ArtifactResolutionService>(modelBuilder, "ServiceProviderArtifactResolutionServices");

            modelBuilder.Entity<SigningCertificate>(certificate =>
            {
                // The table name is fixed. Renaming it changes the database schema.
                certificate.ToTable("ServiceProviderSignCertificates");
                certificate.HasKey(x => x.Id);
                // The certificate bytes have no length limit.
                certificate.Property(x => x.Certificate).IsRequired();
            });

            modelBuilder.Entity<SamlClaimMap>(claimMap =>
            {
                claimMap.ToTable("ServiceProviderClaimMappings");
                claimMap.HasKey(x => x.Id);
                // Each claim type holds up to 250 characters. No uniqueness per provider is set
                // here, so a repeat reaches ToModel, which throws on it.
                claimMap.Property(x => x.OriginalClaimType).HasMaxLength(250).IsRequired();
                claimMap.Property(x => x.NewClaimType).HasMaxLength(250).IsRequired();
            });
        }

        /// <summary>
        /// Maps one endpoint kind to its own table. Binding and Location are required and hold up
        /// to 2000 characters each.
        /// </summary>
        private static void ConfigureService<TService>(ModelBuilder modelBuilder, string table)
            where TService : Service
        {
            modelBuilder.Entity<TService>(service =>
            {
                service.ToTable(table);
                // Index and IsDefault carry no constraint, so two endpoints may share an index or
                // both be default.
                service.HasKey(x => x.Id);
                service.Property(x => x.Binding).HasMaxLength(2000).IsRequired();
                service.Property(x => x.Location).HasMaxLength(2000).IsRequired();
            });
        }
    }
}
