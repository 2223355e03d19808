using System;
using GalviZa.Manager.Api.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Api.Migrations
{
    [DbContext(typeof(SqliteSamlConfigurationDbContext))]
    [Migration("20200914075354_CydetraSamlV3")]
    public class CydetraSamlV3 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "RequireAuthenticationRequestsSigned",
                table: "ServiceProviders",
                nullable: true);

            migrationBuilder.RenameColumn(
                name: "RequireSamlRequestDestination",
                table: "ServiceProviders",
                newName: "RequireSamlMessageDestination");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "RequireAuthenticationRequestsSigned",
                table: "ServiceProviders");

            migrationBuilder.RenameColumn(
                name: "RequireSamlMessageDestination",
                table: "ServiceProviders",
                newName: "RequireSamlRequestDestination");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.AssertionConsumerService", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Binding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(2000);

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

                    b.ToTable("ServiceProviderAssertionConsumerServices");
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SamlClaimMap", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    b.Property<byte[]>("EncryptionCertificate")
                        .HasColumnType("BLOB");

                    b.Property<string>("EntityId")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasMaxLength(200);

                    b.Property<bool?>("RequireAuthenticationRequestsSigned")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("RequireSamlMessageDestination")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("SignAssertions")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("EntityId")
                        .IsUnique();

                    b.ToTable("ServiceProviders");
                });

            modelBuilder.Entity("IdentityServer4.Saml.EntityFramework.Entities.SigningCertificate", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Certificate")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<int>("ServiceProviderId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ServiceProviderId");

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
                    b.HasOne("IdentityServer4.Saml.EntityFramework.Entities.ServiceProvider", "ServiceProvider")
                        .WithMany("SingleLogoutServices")
                        .HasForeignKey("ServiceProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
        }
    }
}
