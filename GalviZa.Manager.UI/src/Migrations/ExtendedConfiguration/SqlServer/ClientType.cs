/*
 * Adds a nullable integer ClientType column to the ExtendedClients table and records the extended
 * configuration model as it stands once that column exists. Up adds the column and Down drops it
 * again, so the two calls undo each other. BuildTargetModel does not touch the database; it
 * describes the four entity mappings of the context as they are after Up has run, including the
 * new property.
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
    /// The DbContext attribute binds this migration to the SQL Server extended configuration
    /// context, and the Migration id string orders it among that context's migrations, which
    /// decides when Up runs relative to the others.
    /// </summary>
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20190401104724_ClientType")]
    public class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows already in ExtendedClients get NULL and no default
            // value is needed for the ALTER to succeed on a non-empty table.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every ClientType value stored since Up ran; a later Up
            // starts again from NULL.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }

        /// <summary>
        /// Nothing here reaches the database: the calls describe the full model after Up, and EF
        /// Core compares it with the model a later migration declares.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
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

                    // Declared as int? to match the nullable column added in Up; making it
                    // non-nullable here without changing Up would leave model and schema out of
                    // step.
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

                    // SQL Server lets a unique index hold only one NULL, so the filter leaves rows
                    // with a NULL NormalizedClientName out of the index and many clients may have
                    // no name while named ones stay unique.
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
