/*
 * Creates the ConfigurationEntries table, a string key-value store whose required Key column is
 * also its primary key, and drops the table on rollback. Up and Down are inverses, but Down
 * deletes every stored entry along with the table. BuildTargetModel describes all four tables as
 * they stand once Up has run. The ExtendedClient entity there has no ClientType property, because
 * the ClientType migration adds it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using GalviZa.Manager.UI.Duende.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    /// <summary>
    /// Ties the migration to this context; EF applies it in the order its Migration id gives among
    /// the migrations for that context.
    /// </summary>
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20180724143733_ConfigurationEntries")]
    public class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key is non-null and the primary key, so each key has one row, and inserting an
            // existing key fails with a unique violation instead of overwriting it. Value is
            // nullable, so a key may be stored with no value.
            migrationBuilder.CreateTable(
                name: "ConfigurationEntries",
                columns: table => new
                {
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // PK_ConfigurationEntries is the constraint name in the database, and a later
                    // migration would use it to alter or drop the key.
                    table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table goes with all its rows, so any settings kept there are gone after a
            // rollback.
            migrationBuilder.DropTable(
                name: "ConfigurationEntries");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.1.0-rtm-30799")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Mirrors the table built in Up, with a string Key as the entity key and an optional
            // Value.
            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ConfigurationEntry", b =>
                {
                    // ValueGeneratedOnAdd tells EF the key is produced when a row is added, but
                    // the table created in Up gives the column no database default.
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

                    // ApiResourceName and NormalizedName each have their own unique index, so a
                    // duplicate is rejected in either column, even when the other column differs.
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

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedClientName")
                        .HasMaxLength(200);

                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    // ClientId and NormalizedClientId are both required and unique, so two clients
                    // can share neither value.
                    b.HasIndex("ClientId")
                        .IsUnique()
                        .HasName("IdIndex");

                    b.HasIndex("NormalizedClientId")
                        .IsUnique()
                        .HasName("ClientIdIndex");

                    // A unique index on a nullable column: NULL names don't collide in PostgreSQL,
                    // but equal non-null names do.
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
