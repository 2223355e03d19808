/*
 * Describes, for Entity Framework Core on PostgreSQL, the database shape of four tables: a
 * key-value store of configuration entries and three tables that hold extra data for client, API
 * resource and identity resource names. BuildModel first sets model-wide annotations, then
 * declares each entity by its full type name as a string, giving its columns, primary key, unique
 * indexes and table name. EF Core's migration tooling compares this model with the context's
 * current model to work out what a new migration must change, so this shape must stay in step with
 * the migrations already applied.
 */
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    /// <summary>
    /// Migration tooling finds the snapshot for a context through this attribute, so it belongs
    /// only to DuendePostgreSqlExtendedConfigurationDbContext.
    /// </summary>
    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    internal class PostgreSqlExtendedConfigurationDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // 63 is PostgreSQL's identifier length limit; EF Core shortens any generated table,
            // column or index name longer than this.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Entries are keyed by the Key string itself; Value has no length or required setting,
            // so it is a nullable column of unbounded length.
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

                // Index names do not follow their columns: ApiNameIndex covers ApiResourceName and
                // ApiResourceNameIndex covers NormalizedName, so anything that refers to an index
                // by name must use these exact strings.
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

                // Nullable, so a client row may have no type.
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

                // The name is optional yet unique; PostgreSQL treats NULLs as distinct in a unique
                // index, so any number of clients may lack a name, while a second client with an
                // equal non-null name is rejected.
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

                // Both the raw and the normalized name are unique, so two identity resources whose
                // different raw names normalize to the same value fail on this index.
                b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasName("IdentityResourceNameIndex");

                b.ToTable("ExtendedIdentityResources");
            });
        }
    }
}
