/*
 * Adds an optional integer ClientType column to the ExtendedClients table and records the
 * resulting model for the MySQL extended configuration context. Up adds the column and Down drops
 * it again. BuildTargetModel describes all four entities as they stand once this step has run, and
 * EF Core compares against that description when it generates the next migration. The identifier
 * in the Migration attribute starts with a numeric stamp that sorts this step after the
 * ConfigurationEntries and data-copy migrations for the same context.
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
    [Migration("20190321122253_ClientType")]
    public class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows already in ExtendedClients need no default. Each
            // existing row gets NULL, and code reading the entity sees a null ClientType until one
            // is written.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored ClientType value. Reverting and then
            // reapplying therefore leaves all rows with NULL again rather than restoring their
            // earlier types.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // A MaxIdentifierLength of 64 matches MySQL's limit on the length of table, column and
            // index names, which bounds the names EF Core may generate for this model.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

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

            // This is declared as int? to match the nullable column added in Up. A non-nullable
            // int here would disagree with the database, and the next generated migration would
            // try to alter the column.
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

            // NormalizedClientName is optional yet unique. The index still admits many rows whose
            // name is NULL, because MySQL does not treat NULLs as equal to each other in a unique
            // index.
            b.HasIndex("NormalizedClientName")
                .IsUnique()
                .HasName("ClientNameIndex");

            b.ToTable("ExtendedClients");
        });

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ExtendedIdentityResource", b =>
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
