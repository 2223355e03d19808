/*
 * Copies the Reserved flag from the three extended tables into the NonEditable column of the
 * matching Clients, ApiResources and IdentityResources rows. Each update joins on a name: clients
 * on ClientId, API resources on ApiResourceName and identity resources on IdentityResourceName.
 * The target tables are not part of the model BuildTargetModel builds, so this migration depends
 * on them and their NonEditable columns already existing when it runs. Down makes no change, so
 * rolling back leaves the copied values in place.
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
    [Migration("20181205163055_ExtendedDataMigration2.3")]
    public class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Uses SQL Server's UPDATE ... FROM join. A Clients row with ClientId "web" and an
            // ExtendedClients row with ClientId "web" and Reserved 1 ends with NonEditable 1; a
            // client with no matching extended row is left as it was. The unique IdIndex on
            // ExtendedClients.ClientId means at most one extended row can match each client.
            migrationBuilder.Sql(@"UPDATE [dbo].[Clients]
                                    SET [NonEditable] = e.reserved
	                                from [dbo].ExtendedClients e
	                                WHERE [dbo].[Clients].ClientId = e.ClientId");

            // API resources are matched by Name against ApiResourceName, which the unique
            // ApiNameIndex keeps to at most one extended row per name; unmatched API resources
            // keep their current NonEditable value.
            migrationBuilder.Sql(@"UPDATE [dbo].[ApiResources]
                                   SET [NonEditable] = e.reserved
	                               from [dbo].ExtendedApiResources e
	                               WHERE [dbo].[ApiResources].Name = e.ApiResourceName");

            // Identity resources are matched the same way through IdentityResourceName, unique
            // under IdentityNameIndex, so each identity resource receives the flag of at most one
            // extended row.
            migrationBuilder.Sql(@"UPDATE [dbo].IdentityResources
                                   SET [NonEditable] = e.reserved
	                               from [dbo].ExtendedIdentityResources e
	                               WHERE [dbo].IdentityResources.Name = e.IdentityResourceName");
        }

        /// <summary>
        /// The body is empty, so reverting past this migration leaves the NonEditable values as Up
        /// set them and changes no schema.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// The model is unchanged by this migration because Up only moves data; the same mappings
        /// describe the context before and after it.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ConfigurationEntry",
                b =>
                {
                    b.Property<string>("Key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Key");

                    b.ToTable("ConfigurationEntries");
                });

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

                    b.HasIndex("ApiResourceName")
                        .IsUnique()
                        .HasName("ApiNameIndex");

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("ApiResourceNameIndex");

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
                        .HasName("IdentityNameIndex");

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("IdentityResourceNameIndex");

                    b.ToTable("ExtendedIdentityResources");
                });
        }
    }
}
