/*
 * Copies each extended row's Reserved flag into the NonEditable column of the matching row in
 * Clients, ApiResources and IdentityResources. It does this with three MySQL multi-table UPDATE
 * statements. Up changes data only, so BuildTargetModel describes the same four entities as after
 * ConfigurationEntries, with no ClientType on ExtendedClient. Down runs no statements, so rolling
 * back leaves the NonEditable values as Up set them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using GalviZa.Manager.BusinessLogic.IdentityServer.Entities.IdentityServer;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20181205164929_ExtendedDataMigration2.3")]
    public class ExtendedDataMigration23 : Migration
    {
        /// <summary>
        /// Clients, ApiResources and IdentityResources are not entities of this model. They and
        /// their NonEditable columns must already exist in the same database when this runs, or the
        /// statements fail.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows match on ClientId, which is unique in ExtendedClients, so each Clients row
            // takes at most one Reserved value. For example, an extended row with ClientId a and
            // Reserved true sets NonEditable to true on the Clients row whose ClientId is a.
            // Clients rows with no match keep their current NonEditable.
            migrationBuilder.Sql(@"UPDATE Clients t1 
                                            INNER JOIN ExtendedClients t2 
                                                 ON t1.ClientId = t2.ClientId
                                    SET t1.NonEditable = t2.Reserved;");
            
            // API resources match Name against ApiResourceName, which ApiNameIndex keeps unique.
            // An extended row naming no existing resource changes nothing.
            migrationBuilder.Sql(@"UPDATE ApiResources t1 
                                            INNER JOIN ExtendedApiResources t2 
                                                 ON t1.Name = t2.ApiResourceName
                                    SET t1.NonEditable = t2.Reserved;");

            // Identity resources follow the same rule, matching Name to IdentityResourceName,
            // which IdentityNameIndex keeps unique.
            migrationBuilder.Sql(@"UPDATE IdentityResources t1 
                                            INNER JOIN ExtendedIdentityResources t2 
                                                 ON t1.Name = t2.IdentityResourceName
                                    SET t1.NonEditable = t2.Reserved;");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The 64-character limit matches MySQL's cap on table, column and index names.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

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

                    // Reserved is the source column read by the three UPDATE statements in Up.
                    b.Property<bool>("Reserved");

                    b.HasKey("Id");

                    // ClientId is both required and unique. That is what lets the join in Up treat
                    // it as a one-to-one key into Clients.
                    b.HasIndex("ClientId")
                        .IsUnique()
                        .HasName("IdIndex");

                    b.HasIndex("NormalizedClientId")
                        .IsUnique()
                        .HasName("ClientIdIndex");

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

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("IdentityResourceNameIndex");

                    b.ToTable("ExtendedIdentityResources");
                });
        }
    }
}
