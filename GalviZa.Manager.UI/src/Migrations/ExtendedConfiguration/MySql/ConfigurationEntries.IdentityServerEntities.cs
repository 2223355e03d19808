/*
 * Creates the ConfigurationEntries key-value table and drops it on rollback. The table has a
 * string Key as its primary key and an optional string Value. Up touches only this table. The
 * other entities in BuildTargetModel (ExtendedApiResource, ExtendedClient and
 * ExtendedIdentityResource) are part of the model but are not created or altered here. This
 * migration's id sorts before those of ExtendedDataMigration23 and ClientType, so it is applied
 * ahead of both.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20180725083018_ConfigurationEntries")]
    public class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key is non-nullable and forms the primary key, so each key appears at most once and
            // inserting an existing key fails. Value may be NULL.
            migrationBuilder.CreateTable(
                            name: "ConfigurationEntries",
                            columns: table => new
                            {
                                Key = table.Column<string>(nullable: false),
                                Value = table.Column<string>(nullable: true)
                            },
                            constraints: table =>
                            {
                                table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                            });
        }

        /// <summary>
        /// Dropping the table deletes every stored entry along with it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ConfigurationEntries");
        }

        /// <summary>
        /// This target model has no ClientType property on ExtendedClient, because that column is
        /// added later by the ClientType migration.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.0-rtm-30799")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer.ConfigurationEntry", b =>
                {
                    // Key has no length cap in the model, unlike the 200-character name columns on
                    // the other entities.
                    b.Property<string>("Key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Key");

                    b.ToTable("ConfigurationEntries");
                });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer.ExtendedApiResource", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    // ApiResourceName and NormalizedName are both required and capped at 200
                    // characters. Each has its own unique index below, so two resources can clash
                    // on either column.
                    b.Property<string>("ApiResourceName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    // The database enforces this uniqueness. An insert or update that repeats an
                    // ApiResourceName fails even if its NormalizedName differs.
                    b.HasIndex("ApiResourceName")
                        .IsUnique()
                        .HasName("ApiNameIndex");

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("ApiResourceNameIndex");

                    b.ToTable("ExtendedApiResources");
                });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer.ExtendedClient", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Description is optional and, unlike ClientId and the normalized columns, has
                    // no length cap.
                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedClientName")
                        .HasMaxLength(200);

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

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer.ExtendedIdentityResource", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("IdentityResourceName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Reserved is a non-nullable bool, so every row holds true or false.
                    // ExtendedDataMigration23 later copies this flag into NonEditable.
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
