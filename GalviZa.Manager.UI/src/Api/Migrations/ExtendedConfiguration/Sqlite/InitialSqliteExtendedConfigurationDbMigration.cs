/*
 * Creates the SQLite schema for three extension tables that sit beside API resources, clients and
 * identity resources. Each row has a text Id key, a name limited to 200 characters, a normalized
 * form of that name and a Reserved flag. Up builds the tables and then their unique indexes, and
 * Down drops the tables. BuildTargetModel records the entity model as it stands after this step,
 * so EF Core can compare later migrations against it. The DbContext and Migration attributes tie
 * the class to its context and give it the ID that places it before the later user search
 * optimization migration.
 */
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
namespace GalviZa.Manager.Api.Migrations.ExtendedConfiguration.Sqlite
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(DuendeSqliteExtendedConfigurationDbContext))]
    [Migration("20171026082828_InitialSqliteExtendedConfigurationDbMigration")]
    public class InitialSqliteExtendedConfigurationDbMigration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no separate boolean type, so Reserved is stored as INTEGER. The Id column
            // gets no database default because the model marks it ValueGeneratedOnAdd, which means
            // key values are assigned on the application side through EF Core.
            migrationBuilder.CreateTable(
                "ExtendedApiResources",
                table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ApiResourceName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    NormalizedName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Reserved = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                null,
                table =>
                {
                    table.PrimaryKey("PK_ExtendedApiResources", x => x.Id);
                },
                null);

            // Description has no length limit. NormalizedClientName is the only nullable name
            // column across these tables, which matters for the unique index built on it below.
            migrationBuilder.CreateTable(
                "ExtendedClients",
                table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ClientId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    NormalizedClientId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    NormalizedClientName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Reserved = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                null,
                table =>
                {
                    table.PrimaryKey("PK_ExtendedClients", x => x.Id);
                },
                null);

            migrationBuilder.CreateTable(
                "ExtendedIdentityResources",
                table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    IdentityResourceName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    NormalizedName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Reserved = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                null,
                table =>
                {
                    table.PrimaryKey("PK_ExtendedIdentityResources", x => x.Id);
                },
                null);

            // The indexes come after all three CreateTable calls because each one needs its table
            // to exist. Both the raw name and the normalized name are unique, so an insert fails
            // if either one collides, even when two raw names differ but share the same normalized
            // text.
            migrationBuilder.CreateIndex(
                "ApiNameIndex",
                "ExtendedApiResources",
                "ApiResourceName",
                null,
                true);

            migrationBuilder.CreateIndex(
                "ApiResourceNameIndex",
                "ExtendedApiResources",
                "NormalizedName",
                null,
                true);

            // IdIndex covers the raw ClientId, while ClientIdIndex covers NormalizedClientId. The
            // index names do not follow the column names, so keep this pairing when matching them
            // against BuildTargetModel.
            migrationBuilder.CreateIndex(
                "IdIndex",
                "ExtendedClients",
                "ClientId",
                null,
                true);

            migrationBuilder.CreateIndex(
                "ClientIdIndex",
                "ExtendedClients",
                "NormalizedClientId",
                null,
                true);

            // NormalizedClientName may be NULL, and SQLite unique indexes treat NULLs as distinct.
            // Any number of clients without a normalized name can therefore coexist, while
            // non-null values must still be unique.
            migrationBuilder.CreateIndex(
                "ClientNameIndex",
                "ExtendedClients",
                "NormalizedClientName",
                null,
                true);

            migrationBuilder.CreateIndex(
                "IdentityNameIndex",
                "ExtendedIdentityResources",
                "IdentityResourceName",
                null,
                true);

            migrationBuilder.CreateIndex(
                "IdentityResourceNameIndex",
                "ExtendedIdentityResources",
                "NormalizedName",
                null,
                true);
        }

        /// <summary>
        /// Dropping a table in SQLite also removes its indexes, so no DropIndex calls are needed.
        /// The tables have no foreign keys between them, so the drop order has no effect.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable("ExtendedApiResources");

            migrationBuilder.DropTable("ExtendedClients");

            migrationBuilder.DropTable("ExtendedIdentityResources");
        }

        /// <summary>
        /// Runs no SQL; it only describes the model after this migration. Entity types are named by
        /// string, so the description does not depend on the CLR classes staying unchanged. It has
        /// to match the schema built in Up, or the next generated migration will contain changes
        /// that were already applied.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.0-rtm-26452");

            // Mirrors the ExtendedApiResources table from Up: a key generated on add, two required
            // 200-character names each with its own unique index, and a Reserved flag.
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

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Leaving out IsRequired here is what makes this column nullable in Up.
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
