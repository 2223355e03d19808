/*
 * Adds a nullable integer ClientType column to the ExtendedClients table and removes it again on
 * rollback. Up and Down are exact inverses, so applying and then reverting leaves the schema as it
 * was, but any ClientType values stored in between are lost. BuildTargetModel records the full
 * model of the four tables as they stand after this step. That model is where the new ClientType
 * property appears beside the other ExtendedClient columns.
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
    /// The DbContext attribute binds this migration to that context only, and the Migration id
    /// fixes where it falls in the ordered list EF applies for that context.
    /// </summary>
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20190401105052_ClientType")]
    public class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows need no default and read NULL until
            // something writes a value.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored ClientType value, since nothing copies
            // them elsewhere first.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }

        /// <summary>
        /// Describes the model once Up has run, and EF takes it as the state this migration leaves
        /// behind, so it has to agree with what Up and Down do to the table.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // PostgreSQL cuts identifiers longer than 63 bytes, so EF shortens the constraint and
            // index names it builds to fit this limit.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ConfigurationEntry", b =>
                {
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

                    // The int? type matches the nullable column added in Up; a plain int here
                    // would disagree with the real column, which can hold NULL.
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

                    // NormalizedClientName may be NULL, and a PostgreSQL unique index treats NULLs
                    // as distinct, so any number of clients without a name can coexist while two
                    // with the same name cannot.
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
