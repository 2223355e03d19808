/*
 * Records the Entity Framework Core model of the extended configuration store for SQL Server, and
 * migration tooling compares the current model against it when generating the next migration.
 * BuildModel sets model-wide annotations and then declares four tables: a string key/value
 * settings table and three extension tables for API resources, clients and identity resources.
 * Each extension table has a string Id primary key, a required name, a required normalized name
 * and a non-nullable Reserved flag, with a unique index on each name column.
 */
using GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    
    
    using Microsoft.EntityFrameworkCore;
    
    // Ties this snapshot to the SQL Server context type, so tooling uses it only for that
    // context's migrations.
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
#pragma warning disable CS1591
    internal class SqlServerExtendedConfigurationDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // The IdentityColumn strategy would apply only to numeric generated keys; every key
            // declared below is a string.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
            
            // The key column is the primary key, so each key string can appear only once. Value
            // has no length or required setting, so it maps to a nullable unbounded column.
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

                    // Required with a 200 length maps to a non-nullable column limited to 200
                    // characters.
                    b.Property<string>("ApiResourceName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(200);

                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    // The raw and normalized names are indexed separately, so an insert fails if
                    // either value already exists in another row.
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

                    // The nullable int lets a client row have no type recorded.
                    b.Property<int?>("ClientType");

                    b.Property<string>("Description");

                    b.Property<string>("NormalizedClientId")
                        .IsRequired()
                        .HasMaxLength(200);

                    // Unlike NormalizedClientId, this column is optional.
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

                    // The filter leaves NULL rows out of the unique index, so many clients may
                    // have no normalized name. Without it SQL Server would allow only one NULL.
                    b.HasIndex("NormalizedClientName")
                        .IsUnique()
                        .HasName("ClientNameIndex")
                        .HasFilter("[NormalizedClientName] IS NOT NULL");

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

                    // The same two-index uniqueness rule as the API resource table applies to
                    // identity resource names.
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
#pragma warning restore CS1591
}
