/*
 * Describes the PostgreSQL schema that the extended configuration context expects for four entity
 * types: a key-value settings table plus extended records for API resources, clients and identity
 * resources. BuildModel declares, per entity, its columns, primary key, unique indexes and table
 * name. Entity types are named by string, so the snapshot holds no reference to the CLR entity
 * classes. Migration tooling compares this model with the live context model to work out the next
 * schema change.
 */
using GalviZa.Manager.UI.Duende.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;


#nullable disable

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{

    /// <summary>
    /// The attribute binds this snapshot to the PostgreSQL extended configuration context, so
    /// tooling picks it for that context only.
    /// </summary>
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    internal class PostgreSqlExtendedConfigurationDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // SerialColumn makes integer keys database-generated via serial columns; 63 matches
            // PostgreSQL's limit on identifier length.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ConfigurationEntry", b =>
                {
                    // The string Key is the primary key; Value carries no length or required rule,
                    // so it maps to a nullable, unbounded column.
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

                    // Both name columns are required and capped at 200 characters.
                    b.Property<string>("ApiResourceName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Reserved is a non-nullable bool, so every row must store true or false.
                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    // Two unique indexes mean no two resources may share either the raw name or
                    // its normalized form.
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

                    // ClientType is a nullable int, so a client may have no type recorded.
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

                    // NormalizedClientName is optional yet unique; PostgreSQL unique indexes treat
                    // NULLs as distinct, so many clients may leave it empty.
                    b.HasIndex("NormalizedClientName")
                        .IsUnique()
                        .HasName("ClientNameIndex");

                    b.ToTable("ExtendedClients");
                });

            // Identity resources use the same shape as API resources: required names, a Reserved
            // flag and uniqueness on both name forms.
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

                    // Each extended entity gets its own table; none declares a foreign key to
                    // another entity here.
                    b.ToTable("ExtendedIdentityResources");
                });
#pragma warning restore 612, 618
        }
    }
}
