/*
 * Copies the Reserved flag from each Extended table into the NonEditable column of the matching
 * core configuration table, without changing the schema. Up runs three MySQL multi-table UPDATE
 * statements, one for each pair of tables, each joined on the client id or resource name. Down is
 * empty, so rolling back leaves the copied values in place. BuildTargetModel repeats the model of
 * the ConfigurationEntries migration, since no entity or column changes here.
 */
namespace GalviZa.Manager.Migrations.ExtendedConfiguration.MySql
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;
    using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
    using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;

    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20181205164929_ExtendedDataMigration2.3")]
    public class ExtendedDataMigration23 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The INNER JOIN limits the update to Clients rows that have an ExtendedClients row
            // with the same ClientId, and all other rows keep their NonEditable value. ClientId is
            // unique in ExtendedClients, so each Clients row matches at most one source row. For
            // example, if a Clients row and an ExtendedClients row both have ClientId "web" and
            // Reserved is true, the Clients row ends with NonEditable true.
            migrationBuilder.Sql(@"UPDATE Clients t1 
                                            INNER JOIN ExtendedClients t2 
                                                 ON t1.ClientId = t2.ClientId
                                    SET t1.NonEditable = t2.Reserved;");

            // API resources are matched by Name against ApiResourceName, which ApiNameIndex keeps
            // unique, so each resource picks up at most one Reserved value. Resources with no
            // extended row are left unchanged.
            migrationBuilder.Sql(@"UPDATE ApiResources t1 
                                            INNER JOIN ExtendedApiResources t2 
                                                 ON t1.Name = t2.ApiResourceName
                                    SET t1.NonEditable = t2.Reserved;");

            // Identity resources are matched by Name against IdentityResourceName, which is unique
            // through IdentityNameIndex. The result is the same one-to-at-most-one copy, and rows
            // without a match are skipped.
            migrationBuilder.Sql(@"UPDATE IdentityResources t1 
                                            INNER JOIN ExtendedIdentityResources t2 
                                                 ON t1.Name = t2.IdentityResourceName
                                    SET t1.NonEditable = t2.Reserved;");
        }

        /// <summary>
        /// Nothing is reversed here: NonEditable keeps whatever Up wrote. Running Up again later
        /// only copies the current Reserved values over the same rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// The SQL in Up names Clients, ApiResources and IdentityResources, which are absent from
        /// this model. Those tables, with their NonEditable columns, must already exist in the same
        /// MySQL database when Up runs, or the statements fail.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.4-rtm-31024")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("GalviZa.Manager.BusinessLogic.Entities.IdentityServer.ConfigurationEntry", b =>
        {
            b.Property<string>("Key")
                .ValueGeneratedOnAdd();

            b.Property<string>("Value");

            b.HasKey("Key");

            b.ToTable("ConfigurationEntries");
        });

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

            // ExtendedClient still has no ClientType here, because the migration that adds that
            // column sorts after this one.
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
