/*
 * Records the Entity Framework Core model for the SQLite SAML configuration context, which the
 * migration tooling compares with the current entity classes to work out what the next migration
 * must change. It describes a service provider table and four child tables, each tied to one
 * provider by a required ServiceProviderId foreign key. Property blocks come first and
 * relationship blocks second. Each child entity is therefore registered twice under the same name,
 * and EF Core merges both calls into one entity. The model here matches the one built by
 * CydetraSamlV3.BuildTargetModel.
 */
using System;
using GalviZa.Manager.Api.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace GalviZa.Manager.Api.Migrations
{
    /// <summary>
    /// The attribute binds this snapshot to SqliteSamlConfigurationDbContext, so the tooling uses
    /// it only when adding or removing migrations for that context.
    /// </summary>
    [DbContext(typeof(SqliteSamlConfigurationDbContext))]
    internal class SqliteSamlConfigurationDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            // Entities are named by string instead of by CLR type, so the snapshot still compiles
            // after the entity classes are renamed or moved. Such a rename then shows up as a
            // model difference in the next migration.
            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.AssertionConsumerService", b =>
                {
                    // The database supplies the Id on insert, so a new entity carries 0 until it
                    // is saved.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // SQLite does not enforce the length on a TEXT column, so the 2000 limit lives
                    // only in the model and is not checked by the database itself.
                    b.Property<string>("Binding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(2000);

                    b.Property<int>("Index")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so each bool flag is stored as an INTEGER
                    // holding 0 or 1.
                    b.Property<bool>("IsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Location")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(2000);

                    b.Property<int>("ServiceProviderId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // This index on the foreign key serves lookups of all endpoints that belong to
                    // one provider.
                    b.HasIndex("ServiceProviderId");

                    b.ToTable("ServiceProviderAssertionConsumerServices");
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SamlClaimMap", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Required on both claim types means a mapping row cannot be saved with either
                    // side missing.
                    b.Property<string>("NewClaimType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(250);

                    b.Property<string>("OriginalClaimType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(250);

                    b.Property<int>("ServiceProviderId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ServiceProviderId");

                    b.ToTable("ServiceProviderClaimMappings");
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.ServiceProvider", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("AllowIdpInitiatedSso")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EncryptAssertions")
                        .HasColumnType("INTEGER");

                    // Unlike the flags, the certificate is optional and may be NULL, and nothing
                    // in the model ties it to EncryptAssertions being true.
                    b.Property<byte[]>("EncryptionCertificate")
                        .HasColumnType("BLOB");

                    b.Property<string>("EntityId")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(200);

                    // Nullable, unlike the other flags. Rows that existed before CydetraSamlV3 hold
                    // NULL here rather than false, so readers must treat a missing value as its
                    // own case.
                    b.Property<bool?>("RequireAuthenticationRequestsSigned")
                        .HasColumnType("INTEGER");

                    // This column was called RequireSamlRequestDestination before CydetraSamlV3. The
                    // snapshot must carry the new name, or the next generated migration would try
                    // to rename it back.
                    b.Property<bool>("RequireSamlMessageDestination")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("SignAssertions")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // The unique index makes the database reject a second provider with an
                    // EntityId already in use. SQLite compares with its default case-sensitive
                    // collation, so "urn:a" and "URN:A" can both be stored.
                    b.HasIndex("EntityId")
                        .IsUnique();

                    b.ToTable("ServiceProviders");
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SigningCertificate", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // A provider can own any number of signing certificates, each held as a
                    // required BLOB in its own row.
                    b.Property<byte[]>("Certificate")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<int>("ServiceProviderId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ServiceProviderId");

                    // The table name differs from the entity name, so this mapping must be kept
                    // when either one changes.
                    b.ToTable("ServiceProviderSignCertificates");
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SingleLogoutService", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Binding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(2000);

                    // Index has no unique constraint, and IsDefault has none either. The database
                    // therefore accepts two endpoints of one provider that share an Index, or that
                    // are both marked default.
                    b.Property<int>("Index")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Location")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(2000);

                    b.Property<int>("ServiceProviderId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ServiceProviderId");

                    b.ToTable("ServiceProviderSingleLogoutServices");
                });

            // Cascade delete means that removing a ServiceProvider row also deletes its rows in
            // all four child tables. IsRequired keeps every child attached to exactly one
            // provider.
            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.AssertionConsumerService", b =>
                {
                    b.HasOne("IdentityServer4.Saml.EntityFramework.Entities.ServiceProvider", "ServiceProvider")
                        .WithMany("AssertionConsumerServices")
                        .HasForeignKey("ServiceProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SamlClaimMap", b =>
                {
                    b.HasOne("IdentityServer4.Saml.EntityFramework.Entities.ServiceProvider", "ServiceProvider")
                        .WithMany("ClaimsMapping")
                        .HasForeignKey("ServiceProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SigningCertificate", b =>
                {
                    b.HasOne("IdentityServer4.Saml.EntityFramework.Entities.ServiceProvider", "ServiceProvider")
                        .WithMany("SigningCertificates")
                        .HasForeignKey("ServiceProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SingleLogoutService", b =>
                {
                    // This is the last of the four relationship blocks. A new child table of
                    // ServiceProvider would need a property block and a matching relationship
                    // block like these.
                    b.HasOne("IdentityServer4.Saml.EntityFramework.Entities.ServiceProvider", "ServiceProvider")
                        .WithMany("SingleLogoutServices")
                        .HasForeignKey("ServiceProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
        }
    }
}
