/*
 * Creates the ConfigurationEntries key-value table for the MySQL extended configuration context
 * and records the model as it stands after that step. Up builds the table with a string primary
 * key and a nullable value, and Down removes it. BuildTargetModel lists the whole context model,
 * including the three Extended tables that this migration neither creates nor changes. Its
 * identifier sorts before the data-copy and ClientType migrations, so the ExtendedClient entity
 * here has no ClientType property yet.
 */
namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;
    using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
    using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20180725083018_ConfigurationEntries")]
    public class ConfigurationEntries : Migration
    {
        protected override void Up (MigrationBuilder migrationBuilder)
        {
            // Key is non-nullable and becomes the primary key, so each key appears at most once,
            // and an insert that repeats a key fails instead of adding a second value. Value may
            // be NULL, so a key can exist with no value.
            migrationBuilder.CreateTable("ConfigurationEntries", table => new
                {
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                }, constraints: table =>
                {
                    table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                });
        }

        protected override void Down (MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored entry with it. Nothing is copied elsewhere
            // first, so reverting this step loses all configuration values.
            migrationBuilder.DropTable("ConfigurationEntries");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.0-rtm-30799")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            // This mapping mirrors the table built in Up: Key is the key column and Value is a
            // string with no length limit or required flag.
            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ConfigurationEntry", b =>
                {
                    b.Property<string>("Key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Key");

                    b.ToTable("ConfigurationEntries");
                });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedApiResource", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    // ApiResourceName and NormalizedName are both required and capped at 200
                    // characters. Each has its own unique index, so no two API resources may share
                    // either value.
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

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedClient", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Unlike NormalizedClientId, NormalizedClientName may be NULL. Its unique
                    // index, ClientNameIndex, still accepts many clients with no name, because
                    // MySQL does not count NULLs as duplicates.
                    b.Property<string>("NormalizedClientName")
                        .HasMaxLength(200);

                    // Reserved is the flag that the data-copy migration in this folder later
                    // writes into NonEditable on the matching core tables.
                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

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

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedIdentityResource", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    // Identity resources follow the same pattern as API resources: a required name
                    // capped at 200 characters, and a normalized copy, each guarded by its own
                    // unique index.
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
