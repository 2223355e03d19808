/*
 * Adds a ConfigurationEntries table to the SQL Server extended configuration schema, holding
 * values under a unique string key. Up creates the table with its primary key and Down drops it
 * again, so the pair is reversible in schema though not in data. BuildTargetModel lists the new
 * entry entity beside the unchanged extended API resource, client and identity resource entities.
 * It also now gives the client name index a non-null filter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    /// <summary>
    /// The leading timestamp in the id orders this step after the earlier step for the same
    /// context.
    /// </summary>
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20180626100745_ConfigurationEntries")]
    public class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key is nvarchar(450) because it is the primary key: SQL Server caps an index key at
            // 900 bytes, and nvarchar uses two bytes per character, so 450 characters is the most
            // that fits. Value is unbounded and may be NULL, so an entry can exist with no value.
            migrationBuilder.CreateTable(
                name: "ConfigurationEntries",
                columns: table => new
                {
                    Key = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // A primary key on Key means each key can be stored only once; inserting an
                    // existing key fails rather than adding a second row.
                    table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                });
        }

        /// <summary>
        /// Dropping the table discards every stored entry, and reapplying Up gives an empty table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ConfigurationEntries");
        }

        /// <summary>
        /// This is the model as it stands after this step, recorded with the product version shown.
        /// Only ConfigurationEntry is new; the other entities repeat the earlier description.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.0-rtm-26452")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Key is the entity's only key and Value its only other column, matching the table
            // created in Up.
            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer.ConfigurationEntry", b =>
                {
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

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer.ExtendedClient", b =>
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

                    // The filter limits the unique index to rows where NormalizedClientName is
                    // set, so any number of clients may leave it NULL while names that are set
                    // must still differ.
                    b.HasIndex("NormalizedClientName")
                        .IsUnique()
                        .HasName("ClientNameIndex")
                        .HasFilter("[NormalizedClientName] IS NOT NULL");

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
