/*
 * Maps the SAML service provider entities to relational tables for Entity Framework Core, and the
 * context runs it from OnModelCreating before the base call. ServiceProvider is the root of the
 * model: its four child collections are each configured from the parent side as required
 * one-to-many relationships with cascade delete, so removing a provider also removes its
 * certificates, services and claim mappings. Each child entity then gets its own table, key and
 * column limits.
 */
namespace IdentityServer4.Saml.EntityFramework.Extensions
{
    using IdentityServer4.Saml.EntityFramework.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;

    /// <summary>
    /// Extends the ModelBuilder interface to allow adding table configurations
    /// </summary>
    public static class ModelBuilderExtensions
    {
        /// <summary>
        /// Configures the service provider context
        /// </summary>
        /// <param name="modelBuilder">The model builder</param>
        public static void ConfigureServiceProviderContext(this ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ServiceProvider>(
                serviceProvider =>
                    {
                        serviceProvider.ToTable("ServiceProviders");
                        serviceProvider.HasKey(k => k.Id);
                        serviceProvider.Property(p => p.EntityId).HasMaxLength(200).IsRequired();
                        // The unique index makes the database reject a second provider with an
                        // EntityId that is already stored.
                        serviceProvider.HasIndex(i => i.EntityId).IsUnique();
                        // IsRequired makes the foreign key non-nullable, so a child row cannot
                        // exist without a provider, and Cascade deletes it along with its
                        // provider.
                        serviceProvider.HasMany(p => p.SigningCertificates).WithOne(p => p.ServiceProvider)
                            .IsRequired().OnDelete(DeleteBehavior.Cascade);
                        serviceProvider.HasMany(p => p.SingleLogoutServices).WithOne(p => p.ServiceProvider)
                            .IsRequired().OnDelete(DeleteBehavior.Cascade);
                        serviceProvider.HasMany(p => p.AssertionConsumerServices).WithOne(p => p.ServiceProvider)
                            .IsRequired().OnDelete(DeleteBehavior.Cascade);
                        serviceProvider.HasMany(p => p.ClaimsMapping).WithOne(p => p.ServiceProvider)
                            .IsRequired().OnDelete(DeleteBehavior.Cascade);
                    });

            // Both Service subtypes get separate tables with the same 2000-character limits on
            // Binding and Location.
            modelBuilder.Entity<SingleLogoutService>(service =>
            {
                service.ToTable("ServiceProviderSingleLogoutServices");
                service.HasKey(p => p.Id);
                service.Property(p => p.Binding).HasMaxLength(2000).IsRequired();
                service.Property(p => p.Location).HasMaxLength(2000).IsRequired();
            });

            modelBuilder.Entity<AssertionConsumerService>(service =>
            {
                service.ToTable("ServiceProviderAssertionConsumerServices");
                service.HasKey(p => p.Id);
                service.Property(p => p.Binding).HasMaxLength(2000).IsRequired();
                service.Property(p => p.Location).HasMaxLength(2000).IsRequired();
            });

            modelBuilder.Entity<SigningCertificate>(certs =>
            {
                certs.ToTable("ServiceProviderSignCertificates");
                certs.HasKey(p => p.Id);
                // Certificate bytes are required but have no length limit.
                certs.Property(p => p.Certificate).IsRequired();
            });

            modelBuilder.Entity<SamlClaimMap>(claimMap =>
            {
                claimMap.ToTable("ServiceProviderClaimMappings");
                claimMap.HasKey(k => k.Id);
                // Both claim types are required and capped at 250 characters.
                claimMap.Property(p => p.NewClaimType).HasMaxLength(250).IsRequired();
                claimMap.Property(p => p.OriginalClaimType).HasMaxLength(250).IsRequired();
            });
        }
    }
}
