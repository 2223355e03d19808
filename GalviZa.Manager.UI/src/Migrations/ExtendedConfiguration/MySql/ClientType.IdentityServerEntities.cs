/*
 * Adds a nullable integer ClientType column to the ExtendedClients table and drops it again on
 * rollback. The DbContext and Migration attributes bind this class to
 * DuendeMySqlExtendedConfigurationDbContext. EF Core applies that context's migrations in order of
 * their ids, calling Up going forward and Down going back. BuildTargetModel records the whole
 * model as it stands once Up has run. That model has four entities: ConfigurationEntry,
 * ExtendedApiResource, ExtendedClient and ExtendedIdentityResource, and ExtendedClient now carries
 * the new ClientType property.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    /// <summary>
    /// The context type and the migration id together decide which database this runs against and
    /// where it falls in the sequence. Ids compare as strings, so this migration runs after the
    /// ConfigurationEntries and ExtendedDataMigration23 migrations.
    /// </summary>
    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20190321122253_ClientType")]
    public class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable and has no default, so rows already in ExtendedClients get
            // NULL rather than 0, and the model reads the value as int?.
            migrationBuilder.AddColumn<int>(
                            name: "ClientType",
                            table: "ExtendedClients",
                            nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored ClientType value, and running Up again
            // brings the column back with NULL in each row.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // MySQL caps identifier names at 64 characters, which limits the table, key and index
            // names used in this model.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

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

                    // This is the one property that differs from the previous target model, and it
                    // is the only change Up makes.
                    b.Property<int?>("ClientType");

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

                    // NormalizedClientName is not required but its index is unique. MySQL lets any
                    // number of rows hold NULL in a unique index, so only non-null names must
                    // differ.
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
