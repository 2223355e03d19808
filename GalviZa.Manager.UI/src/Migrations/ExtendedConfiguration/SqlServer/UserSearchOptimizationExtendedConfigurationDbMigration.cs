/*
 * Records the extended configuration model for the three extended resource entities without
 * changing the database. Up and Down are both empty, so applying or reverting the migration
 * changes no schema and no data, while EF Core still records it as applied in its migration
 * history. BuildTargetModel describes the client, API resource and identity resource mappings with
 * their unique name indexes, which EF Core compares with the model a later migration declares.
 */
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20171122163718_UserSearchOptimizationExtendedConfigurationDbMigration")]
    public class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        /// <summary>
        /// Applying this migration runs no statements, yet it still counts as applied, so later
        /// migrations in the ordered list can follow it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Only three entities are mapped at this point; ConfigurationEntry is absent from this
        /// model.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.2")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // The index is named through HasDatabaseName, so the name in the database is
                    // ApiNameIndex and not a name derived from the property.
                    b.HasIndex("ApiResourceName")
                        .IsUnique()
                        .HasDatabaseName("ApiNameIndex");

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("ApiResourceNameIndex");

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

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedClientName")
                        .HasMaxLength(200);

                    // Reserved is a non-nullable bool, so every extended client row carries an
                    // explicit true or false.
                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    b.HasIndex("ClientId")
                        .IsUnique()
                        .HasDatabaseName("IdIndex");

                    b.HasIndex("NormalizedClientId")
                        .IsUnique()
                        .HasDatabaseName("ClientIdIndex");

                    // Declared unique with no filter, so under SQL Server's handling of NULL in a
                    // unique index at most one client in this model could have a NULL
                    // NormalizedClientName.
                    b.HasIndex("NormalizedClientName")
                        .IsUnique()
                        .HasDatabaseName("ClientNameIndex");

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
                        .HasDatabaseName("IdentityNameIndex");

                    // NormalizedName has its own unique index next to the one on
                    // IdentityResourceName, so a new identity resource is rejected if either value
                    // already exists.
                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("IdentityResourceNameIndex");

                    b.ToTable("ExtendedIdentityResources");
                });
        }
    }
}
