/*
 * Adds a migration step for the same context that changes no tables. Because Up and Down are
 * empty, applying or reverting it only adds or removes its row in EF Core's migrations history
 * table. BuildTargetModel restates the same entities, columns and unique indexes as the initial
 * migration and differs only in its version annotation, so the two models have no schema
 * difference. Its ID sorts after the initial migration, so it runs once those tables already
 * exist.
 */
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
namespace GalviZa.Manager.Api.Migrations.ExtendedConfiguration.Sqlite
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <summary>
    /// Naming the same context as the initial migration keeps this step in that context's migration
    /// chain; with a different context type, it would be listed for that context instead.
    /// </summary>
    [DbContext(typeof(DuendeSqliteExtendedConfigurationDbContext))]
    [Migration("20171122163430_UserSearchOptimizationExtendedConfigurationDbMigration")]
    public class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // NB: empty migration required because we are using normalized IndexName via EF Config but schema is unchanged
        }

        /// <summary>
        /// Reverting to the initial migration runs this empty Down, which leaves the tables,
        /// indexes and data as they are.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // NB: empty migration required because we are using normalized IndexName via EF Config but schema is unchanged
        }

        /// <summary>
        /// Later migrations are compared against the newest recorded model. Keeping this model
        /// identical to the initial one is what makes the empty Up and Down consistent with the
        /// schema.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.2");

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

                    // As in the initial migration, this unique index is on a nullable column, so
                    // SQLite lets many rows with a NULL NormalizedClientName coexist.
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
