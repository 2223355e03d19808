/*
 * Copies the Reserved flag kept in the three extended tables onto the NonEditable column of the
 * Clients, ApiResources and IdentityResources tables, matching rows by client id or resource name.
 * The three UPDATE statements do not depend on one another and run in the order written when the
 * step is applied. Down does nothing, so reverting leaves the copied values in place.
 * BuildTargetModel repeats the extended model unchanged apart from a maximum identifier length
 * annotation.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    /// <summary>
    /// The dotted id is kept as the migration name, while the class name drops the dot because a C#
    /// identifier cannot contain one.
    /// </summary>
    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20181205163055_ExtendedDataMigration2.3")]
    public class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each Clients row whose ClientId equals an ExtendedClients ClientId takes that row's
            // reserved value. ClientId is uniquely indexed in ExtendedClients, so at most one row
            // matches. Clients with no extended row keep whatever NonEditable held before. The
            // statement needs Clients and its NonEditable column to exist in the same database.
            migrationBuilder.Sql(@"UPDATE [Clients]
                                    SET [NonEditable] = e.reserved
	                                from ExtendedClients e
	                                WHERE [Clients].ClientId = e.ClientId");
            // This is the same copy for API resources, joined on resource name. ApiResourceName is
            // unique in ExtendedApiResources, so a resource called, say, orders gets the flag of
            // the single extended row named orders.
            migrationBuilder.Sql(@"UPDATE [ApiResources]
                                   SET [NonEditable] = e.reserved
	                               from ExtendedApiResources e
	                               WHERE [ApiResources].Name = e.ApiResourceName");
            // Identity resources are matched on IdentityResourceName, which also carries a unique
            // index, and unmatched rows are left as they were.
            migrationBuilder.Sql(@"UPDATE IdentityResources
                                   SET [NonEditable] = e.reserved
	                               from ExtendedIdentityResources e
	                               WHERE IdentityResources.Name = e.IdentityResourceName");
        }

        /// <summary>
        /// Empty, so reverting keeps the NonEditable values set by Up and leaves the extended
        /// tables untouched.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // MaxIdentifierLength 128 records the SQL Server limit on identifier names; the rest
            // of the model matches the previous step.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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
