/*
 * Copies the Reserved flag from the three extended tables into the NonEditable column of the
 * matching Clients, ApiResources and IdentityResources rows. Up runs three raw PostgreSQL UPDATE
 * ... FROM statements, one per resource kind, each joining on the client ID or the resource name.
 * It changes data only, so BuildTargetModel carries the same schema as the ConfigurationEntries
 * snapshot. The target tables are not part of this context's model, and each must already have a
 * NonEditable column when Up runs.
 */
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20181205165028_ExtendedDataMigration2.3")]
    public class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // In a C# verbatim string a doubled quote yields one double quote, so PostgreSQL
            // receives quoted, case-sensitive identifiers; unquoted names would be folded to lower
            // case. Each client joins at most one extended row, because ClientId is unique in
            // ExtendedClients. Clients without a match keep their NonEditable value. Example:
            // client "web" paired with extended row "web" whose Reserved is true ends with
            // NonEditable true.
            migrationBuilder.Sql(
            @"UPDATE ""Clients""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From ""ExtendedClients""
	                                WHERE ""Clients"".""ClientId"" = ""ExtendedClients"".""ClientId"";");
            // Matches Name against ApiResourceName, which is unique through ApiNameIndex, so each
            // API resource takes at most one Reserved value. Reserved is unqualified and resolves
            // only if just one of the two joined tables has a column of that name.
            migrationBuilder.Sql(
            @"UPDATE ""ApiResources""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From ""ExtendedApiResources""
	                                WHERE ""ApiResources"".""Name"" = ""ExtendedApiResources"".""ApiResourceName"";");

            // The same join by name for identity resources, relying on the unique
            // IdentityNameIndex. None of the three statements reads what another writes, so their
            // order does not change the result.
            migrationBuilder.Sql(
            @"UPDATE ""IdentityResources""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From ""ExtendedIdentityResources""
	                                WHERE ""IdentityResources"".""Name"" = ""ExtendedIdentityResources"".""IdentityResourceName"";");

        }

        /// <summary>
        /// The earlier NonEditable values are not saved anywhere, so reverting this migration
        /// leaves the copied values in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// The schema matches the previous snapshot because Up alters rows only. Keeping it
        /// unchanged stops the next scaffolded migration from emitting schema changes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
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

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedClientName")
                        .HasMaxLength(200);

                    // Reserved is the source column that the first UPDATE in Up reads for each
                    // matched client.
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
