/*
 * Copies each Reserved flag from the extended tables into the NonEditable column of the matching
 * Clients, ApiResources and IdentityResources rows. Clients are matched by ClientId and the two
 * resource kinds by name. Only data changes: the schema and the model in BuildTargetModel stay as
 * they were. The three statements are independent, each writing to one target table. Down does
 * nothing, so rolling back keeps the copied values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using GalviZa.Manager.UI.Duende.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20181205165028_ExtendedDataMigration2.3")]
    public class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // UPDATE with FROM is PostgreSQL's join update: a Clients row changes only when an
            // ExtendedClients row has the same ClientId, and rows without a match keep their
            // NonEditable value. For example, a Clients row with ClientId "web" and an
            // ExtendedClients row "web" with Reserved true ends with NonEditable true. The unique
            // IdIndex on ExtendedClients.ClientId lets at most one source row match. Names are
            // double-quoted because PostgreSQL folds unquoted names to lower case.
            migrationBuilder.Sql(@"UPDATE ""Clients""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From ""ExtendedClients""
	                                WHERE ""Clients"".""ClientId"" = ""ExtendedClients"".""ClientId"";");

            // Pairs ApiResources.Name with ApiResourceName, and the unique ApiNameIndex lets each
            // target row get at most one value.
            migrationBuilder.Sql(@"UPDATE ""ApiResources""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From ""ExtendedApiResources""
	                                WHERE ""ApiResources"".""Name"" = ""ExtendedApiResources"".""ApiResourceName"";");

            // The same pairing for identity resources, by Name and IdentityResourceName, with
            // IdentityNameIndex keeping the source side unique. Clients, ApiResources and
            // IdentityResources are not in this context's model, so they must already exist in the
            // same database with a NonEditable column, or Up fails.
            migrationBuilder.Sql(@"UPDATE ""IdentityResources""
	                                SET   ""NonEditable"" = ""Reserved""
	                                From ""ExtendedIdentityResources""
	                                WHERE ""IdentityResources"".""Name"" = ""ExtendedIdentityResources"".""IdentityResourceName"";");
        }

        /// <summary>
        /// Left empty, so reverting removes this migration from the history but leaves every
        /// NonEditable value as copied. The earlier values were never saved, so there is nothing to
        /// restore.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Matches the model before this migration, because Up changes data and leaves the
        /// structure alone.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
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

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedClientName")
                        .HasMaxLength(200);

                    // Reserved is the value Up copies. It is a non-nullable bool, so every matched
                    // row hands over true or false, never NULL.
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
