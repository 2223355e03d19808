/*
 * Records a step for the SQL Server extended configuration context that makes no database changes.
 * Up and Down are both empty, so applying or reverting it only adds or removes its entry in the
 * migrations history. BuildTargetModel describes the three extended tables for API resources,
 * clients and identity resources as they stand after this step. Each of those tables has a string
 * key, a Reserved flag and unique indexes on its raw and normalized name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    /// <summary>
    /// Ties the migration to the SQL Server extended configuration context, so it is listed and
    /// applied only for that context. The leading timestamp in the id in the next attribute fixes
    /// its place in the sequence.
    /// </summary>
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20171122163718_UserSearchOptimizationExtendedConfigurationDbMigration")]
    public class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        /// <summary>
        /// Empty, so applying this step runs no SQL against the database.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }

        /// <summary>
        /// Empty as well, so reverting removes nothing from the database.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }

        /// <summary>
        /// Describes the model as it stands once this migration is applied. Entities are named by
        /// their full type name as strings, so this description stays fixed even if those classes
        /// later change.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.2")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // There are two unique indexes, one on the name as entered and one on
                    // NormalizedName, so a new resource is rejected if either value matches an
                    // existing row.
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
                    b.Property<string>("Id").ValueGeneratedOnAdd();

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

                    b.HasIndex("ClientId")
                        .IsUnique()
                        .HasDatabaseName("IdIndex");

                    b.HasIndex("NormalizedClientId")
                        .IsUnique()
                        .HasDatabaseName("ClientIdIndex");

                    // NormalizedClientName may be null and this unique index has no filter, so in
                    // SQL Server at most one client row can leave it empty.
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

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("IdentityResourceNameIndex");

                    b.ToTable("ExtendedIdentityResources");
                });
        }

    }
}
