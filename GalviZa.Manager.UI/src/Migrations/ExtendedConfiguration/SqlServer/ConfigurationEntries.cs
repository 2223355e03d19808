/*
 * Creates the ConfigurationEntries table, a key/value store whose primary key is the Key column,
 * and records the extended configuration model after that table exists. Up creates the table and
 * Down drops it, removing all stored entries. BuildTargetModel only describes the mappings for the
 * configuration entry and the three extended resource entities; it issues no statements to the
 * database.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    /// <summary>
    /// The Migration id string places this migration in the context's ordered migration list; EF
    /// Core applies pending ones in that order.
    /// </summary>
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20180626100745_ConfigurationEntries")]
    public class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key is nvarchar(450) rather than nvarchar(max) because it is the primary key: SQL
            // Server caps an index key at 900 bytes and nvarchar uses two bytes per character.
            // Value is nullable, so an entry can exist with no value.
            migrationBuilder.CreateTable(
                name: "ConfigurationEntries",
                columns: table => new
                {
                    Key = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table => { table.PrimaryKey("PK_ConfigurationEntries", x => x.Key); });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every configuration entry along with it.
            migrationBuilder.DropTable("ConfigurationEntries");
        }

        /// <summary>
        /// Describes the model after Up has run; the ConfigurationEntry mapping below must match
        /// the table created in Up, or a later model comparison would find a difference to migrate.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.0-rtm-26452")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ConfigurationEntry",
                b =>
                {
                    b.Property<string>("Key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Key");

                    b.ToTable("ConfigurationEntries");
                });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedApiResource",
                b =>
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

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedClient",
                b =>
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

                    // ClientId and NormalizedClientId each carry their own unique index, so two
                    // clients are rejected if either value matches, even when the other differs.
                    b.HasIndex("ClientId")
                        .IsUnique()
                        .HasName("IdIndex");

                    b.HasIndex("NormalizedClientId")
                        .IsUnique()
                        .HasName("ClientIdIndex");

                    // The filter keeps rows with a NULL NormalizedClientName out of the unique
                    // index, since SQL Server would otherwise allow only one such row.
                    b.HasIndex("NormalizedClientName")
                        .IsUnique()
                        .HasName("ClientNameIndex")
                        .HasFilter("[NormalizedClientName] IS NOT NULL");

                    b.ToTable("ExtendedClients");
                });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedIdentityResource",
                b =>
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
