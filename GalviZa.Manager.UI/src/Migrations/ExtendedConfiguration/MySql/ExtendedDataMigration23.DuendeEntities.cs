/*
 * Copies the Reserved flag kept in the extended tables onto the NonEditable column of the matching
 * client, API resource and identity resource rows, using three MySQL multi-table UPDATE
 * statements. Each statement pairs rows by name through an inner join, so any row without a
 * partner in the extended table keeps its current NonEditable value. BuildTargetModel repeats the
 * extended model unchanged from the ConfigurationEntries migration, because this step moves data
 * and alters no table of this context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviZa.Manager.UI.Duende.Configuration.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20181205164929_ExtendedDataMigration2.3")]
    public partial class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // UPDATE with INNER JOIN is MySQL's multi-table form, and Clients with its NonEditable
            // column lies outside this context's model, so both must already exist in the same
            // database. ExtendedClients.ClientId has a unique index, so each Clients row matches
            // at most one extended row. For example, a client whose extended row has Reserved = 1
            // ends with NonEditable = 1.
            migrationBuilder.Sql(@"UPDATE Clients t1 
                                            INNER JOIN ExtendedClients t2 
                                                 ON t1.ClientId = t2.ClientId
                                    SET t1.NonEditable = t2.Reserved;");
            // API resources are matched by comparing Name with ApiResourceName, which ApiNameIndex
            // keeps unique, so each ApiResources row receives at most one Reserved value.
            migrationBuilder.Sql(@"UPDATE ApiResources t1 
                                            INNER JOIN ExtendedApiResources t2 
                                                 ON t1.Name = t2.ApiResourceName
                                    SET t1.NonEditable = t2.Reserved;");
            // Identity resources follow the same rule, joining Name to IdentityResourceName, which
            // is uniquely indexed.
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
            // The annotations match those of the ClientType migration, since this step leaves this
            // context's model as it was.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ConfigurationEntry", b =>
            {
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

                b.Property<string>("ApiResourceName")
                    .IsRequired()
                    .HasMaxLength(200);

                b.Property<string>("NormalizedName")
                    .IsRequired()
                    .HasMaxLength(200);

                // Reserved is a non-nullable bool, and the UPDATE statements in Up read it as the
                // source value for NonEditable.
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

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Duende.Entities.IdentityServer.ExtendedClient", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("ClientId")
                    .IsRequired()
                    .HasMaxLength(200);

                // ExtendedClients has no ClientType here, which places this migration before
                // ClientType in the sequence.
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
                    .HasName("ClientNameIndex");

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
                    .HasName("IdentityNameIndex");

                b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasName("IdentityResourceNameIndex");

                b.ToTable("ExtendedIdentityResources");
            });
        }
    }
}
