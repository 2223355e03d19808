/*
 * Adds a nullable integer ClientType column to the ExtendedClients table of the MySQL extended
 * configuration database, and removes it again on rollback. Up and Down are exact inverses on that
 * one column. BuildTargetModel records the whole model as it stands once the column exists, so EF
 * has a starting point to compare against for the next change. The ClientType property declared in
 * that model must keep matching the column that Up adds.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviZa.Manager.UI.Duende.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20190321122253_ClientType")]
    public partial class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // nullable: true lets the rows already in ExtendedClients take NULL, so the column can
            // be added without supplying a value for each existing row.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every ClientType value stored since Up ran, and a later
            // Up brings the column back empty.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // 64 is MySQL's limit on identifier length, and it bounds the names used for the keys
            // and indexes of this provider.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ConfigurationEntry", b =>
            {
                b.Property<string>("Key")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Value");

                b.HasKey("Key");

                b.ToTable("ConfigurationEntries");
            });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ExtendedApiResource", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("ApiResourceName")
                    .IsRequired()
                    .HasMaxLength(200);

                b.Property<string>("NormalizedName")
                    .IsRequired()
                    .HasMaxLength(200);

                b.Property<bool>("Reserved");

                b.HasKey("Id");

                b.HasIndex("ApiResourceName")
                    .IsUnique()
                    .HasName("ApiNameIndex");

                b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasName("ApiResourceNameIndex");

                b.ToTable("ExtendedApiResources");
            });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ExtendedClient", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("ClientId")
                    .IsRequired()
                    .HasMaxLength(200);

                // int? mirrors the nullable column added in Up, and this is the one property here
                // that the target models of ConfigurationEntries and ExtendedDataMigration2.3 do
                // not list.
                b.Property<int?>("ClientType");

                b.Property<string>("Description");

                b.Property<string>("NormalizedClientId")
                    .IsRequired()
                    .HasMaxLength(200);

                // NormalizedClientName is optional yet carries a unique index below; MySQL unique
                // indexes accept several NULL rows, so only the non-null names must be distinct.
                b.Property<string>("NormalizedClientName")
                    .HasMaxLength(200);

                b.Property<bool>("Reserved");

                b.HasKey("Id");

                // ClientId and NormalizedClientId each have their own unique index, so two clients
                // whose ids normalize to the same value are rejected by ClientIdIndex even when
                // IdIndex would accept both.
                b.HasIndex("ClientId")
                    .IsUnique()
                    .HasName("IdIndex");

                b.HasIndex("NormalizedClientId")
                    .IsUnique()
                    .HasName("ClientIdIndex");

                b.HasIndex("NormalizedClientName")
                    .IsUnique()
                    .HasName("ClientNameIndex");

                b.ToTable("ExtendedClients");
            });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ExtendedIdentityResource", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("IdentityResourceName")
                    .IsRequired()
                    .HasMaxLength(200);

                b.Property<string>("NormalizedName")
                    .IsRequired()
                    .HasMaxLength(200);

                b.Property<bool>("Reserved");

                b.HasKey("Id");

                b.HasIndex("IdentityResourceName")
                    .IsUnique()
                    .HasName("IdentityNameIndex");

                b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasName("IdentityResourceNameIndex");

                b.ToTable("ExtendedIdentityResources");
            });
        }
    }
}
