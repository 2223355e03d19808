/*
 * Changes neither schema nor data, because Up and Down are both empty. Applying it only adds its
 * id to EF's migrations history, and reverting only removes it. BuildTargetModel still describes
 * ExtendedApiResources, ExtendedClients and ExtendedIdentityResources with their unique name
 * indexes. The model has neither the ConfigurationEntries entity nor the ClientType property,
 * since the ConfigurationEntries and ClientType migrations add those.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.Internal;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using GalviZa.Manager.UI.Duende.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    /// <summary>
    /// Binds the migration to this context. Its id decides its place in the order EF applies, even
    /// though it issues no commands.
    /// </summary>
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20171122163921_UserSearchOptimizationExtendedConfigurationDbMigration")]
    public class UserSearchOptimizationExtendedConfigurationDbMigration : Migration
    {
        /// <summary>
        /// No operations run here, so the database is left exactly as the previous migration left
        /// it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Reverting is likewise a no-op apart from the history row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Unlike the other models in this folder, this one sets no maximum identifier length
        /// annotation, only the value generation strategy and tool version.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "1.1.2");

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

                    // HasDatabaseName sets the index's name in the database, the same job HasName
                    // does in the other migrations. A later migration refers to that name to alter
                    // or drop the index.
                    b.HasIndex("ApiResourceName")
                        .IsUnique()
                        .HasDatabaseName("ApiNameIndex");

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("ApiResourceNameIndex");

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

                    // Reserved is a non-nullable bool, so every extended client row holds true or
                    // false.
                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    b.HasIndex("ClientId")
                        .IsUnique()
                        .HasDatabaseName("IdIndex");

                    b.HasIndex("NormalizedClientId")
                        .IsUnique()
                        .HasDatabaseName("ClientIdIndex");

                    // NormalizedClientName is nullable, so this unique index allows many rows with
                    // NULL there but rejects two rows with the same non-null name.
                    b.HasIndex("NormalizedClientName")
                        .IsUnique()
                        .HasDatabaseName("ClientNameIndex");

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
                        .HasDatabaseName("IdentityNameIndex");

                    // Both name columns of an identity resource are required and individually
                    // unique, so neither can repeat across rows.
                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("IdentityResourceNameIndex");

                    b.ToTable("ExtendedIdentityResources");
                });
        }
    }
}
