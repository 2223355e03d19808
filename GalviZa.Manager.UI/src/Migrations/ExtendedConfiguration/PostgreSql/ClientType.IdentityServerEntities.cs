/*
 * Adds a nullable integer ClientType column to the ExtendedClients table and removes it again on
 * rollback. EF Core runs Up when the migration is applied and Down when it is reverted. It reads
 * BuildTargetModel as the full model that exists once Up has run, and compares that snapshot with
 * the next migration's to work out later schema changes. The snapshot therefore lists every entity
 * of the extended configuration context, including the new ClientType property on ExtendedClient.
 */
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    /// <summary>
    /// Binds the migration to this context, so tooling applies it only to that context's database.
    /// The ID in the next attribute sorts it among its sibling migrations and is the value stored
    /// in the migrations history table once it has run.
    /// </summary>
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20190401105052_ClientType")]
    public class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // nullable: true lets the column be added to a table that already holds rows without
            // supplying a default, so every existing client gets NULL for ClientType.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every ClientType value stored since Up ran, and
            // reapplying Up brings the column back with NULL in every row.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The identity strategy governs how Npgsql generates integer key values.
            // MaxIdentifierLength 63 matches PostgreSQL's identifier limit, so EF Core shortens
            // longer generated names, such as constraint or index names, to fit.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn)
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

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

                    // Declared as int? to match the nullable column added in Up. If the two
                    // disagreed, the next scaffolded migration would try to alter the column.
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

                    // PostgreSQL treats NULLs as distinct in a unique index, so several clients
                    // may leave NormalizedClientName null, while non-null names must still differ.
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
