/*
 * Records a model snapshot for the extended configuration context without changing the database.
 * Up and Down are empty, so applying or reverting this migration only adds or removes its entry in
 * the migrations history. BuildTargetModel gives EF Core the model at this point, covering the
 * three extended tables for API resources, clients and identity resources. The snapshot has no
 * ConfigurationEntry entity and no ClientType property; the ConfigurationEntries and ClientType
 * migrations add those.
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
    [Migration("20171122163921_UserSearchOptimizationExtendedConfigurationDbMigration")]
    public class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // No MaxIdentifierLength annotation is set here. The snapshots from
            // ConfigurationEntries onward add it with PostgreSQL's limit of 63.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn)
                .HasAnnotation("ProductVersion", "1.1.2");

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

                // HasDatabaseName sets the index name in the database. The other snapshots set the
                // same names with HasName, so the index names agree across all of them.
                b.HasIndex("ApiResourceName")
                    .IsUnique()
                    .HasDatabaseName("ApiNameIndex");

                b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasDatabaseName("ApiResourceNameIndex");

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

                // Unlike NormalizedClientId, this column is optional. Its unique ClientNameIndex
                // still admits many NULL rows, because PostgreSQL treats NULLs as distinct.
                b.Property<string>("NormalizedClientName")
                    .HasMaxLength(200);

                b.Property<bool>("Reserved");

                b.HasKey("Id");

                b.HasIndex("ClientId")
                    .IsUnique()
                    .HasDatabaseName("IdIndex");

                b.HasIndex("NormalizedClientId")
                    .IsUnique()
                    .HasDatabaseName("ClientIdIndex");

                b.HasIndex("NormalizedClientName")
                    .IsUnique()
                    .HasDatabaseName("ClientNameIndex");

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
                    .HasDatabaseName("IdentityNameIndex");

                // Each identity resource has two unique indexes, IdentityNameIndex on the given
                // name and IdentityResourceNameIndex on the normalized one, so an insert is
                // rejected if either value repeats.
                b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasDatabaseName("IdentityResourceNameIndex");

                b.ToTable("ExtendedIdentityResources");
            });
        }
    }
}
