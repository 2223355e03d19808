using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.ExtendedConfiguration
{
    /// <summary>
    /// The extended configuration's first migration (its three tables and their unique indexes), as
    /// SQLite's InitialSqliteExtendedConfigurationDbMigration holds it, for the other engines: their
    /// later migrations (UserSearchOptimization, ConfigurationEntries, ClientType, ...) start from
    /// these tables. Each engine's column types follow from the CLR types.
    /// </summary>
    public abstract class InitialExtendedConfigurationDbMigration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ExtendedApiResources",
                columns: table => new
                {
                    Id = table.Column<string>(maxLength: 450, nullable: false),
                    ApiResourceName = table.Column<string>(maxLength: 200, nullable: false),
                    NormalizedName = table.Column<string>(maxLength: 200, nullable: false),
                    Reserved = table.Column<bool>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_ExtendedApiResources", x => x.Id));

            migrationBuilder.CreateTable(
                name: "ExtendedClients",
                columns: table => new
                {
                    Id = table.Column<string>(maxLength: 450, nullable: false),
                    ClientId = table.Column<string>(maxLength: 200, nullable: false),
                    Description = table.Column<string>(nullable: true),
                    NormalizedClientId = table.Column<string>(maxLength: 200, nullable: false),
                    NormalizedClientName = table.Column<string>(maxLength: 200, nullable: true),
                    Reserved = table.Column<bool>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_ExtendedClients", x => x.Id));

            migrationBuilder.CreateTable(
                name: "ExtendedIdentityResources",
                columns: table => new
                {
                    Id = table.Column<string>(maxLength: 450, nullable: false),
                    IdentityResourceName = table.Column<string>(maxLength: 200, nullable: false),
                    NormalizedName = table.Column<string>(maxLength: 200, nullable: false),
                    Reserved = table.Column<bool>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_ExtendedIdentityResources", x => x.Id));

            migrationBuilder.CreateIndex("ApiNameIndex", "ExtendedApiResources", "ApiResourceName", unique: true);
            migrationBuilder.CreateIndex("ApiResourceNameIndex", "ExtendedApiResources", "NormalizedName", unique: true);
            migrationBuilder.CreateIndex("IdIndex", "ExtendedClients", "ClientId", unique: true);
            migrationBuilder.CreateIndex("ClientIdIndex", "ExtendedClients", "NormalizedClientId", unique: true);
            migrationBuilder.CreateIndex("ClientNameIndex", "ExtendedClients", "NormalizedClientName", unique: true);
            migrationBuilder.CreateIndex("IdentityNameIndex", "ExtendedIdentityResources", "IdentityResourceName", unique: true);
            migrationBuilder.CreateIndex("IdentityResourceNameIndex", "ExtendedIdentityResources", "NormalizedName", unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable("ExtendedApiResources");
            migrationBuilder.DropTable("ExtendedClients");
            migrationBuilder.DropTable("ExtendedIdentityResources");
        }
    }

    [DbContext(typeof(DuendeSqlServerExtendedConfigurationDbContext))]
    [Migration("20171026082828_InitialSqlServerExtendedConfigurationDbMigration")]
    public class InitialSqlServerExtendedConfigurationDbMigration : InitialExtendedConfigurationDbMigration
    {
    }

    [DbContext(typeof(DuendeMySqlExtendedConfigurationDbContext))]
    [Migration("20171026082828_InitialMySqlExtendedConfigurationDbMigration")]
    public class InitialMySqlExtendedConfigurationDbMigration : InitialExtendedConfigurationDbMigration
    {
    }

    [DbContext(typeof(DuendePostgreSqlExtendedConfigurationDbContext))]
    [Migration("20171026082828_InitialPostgreSqlExtendedConfigurationDbMigration")]
    public class InitialPostgreSqlExtendedConfigurationDbMigration : InitialExtendedConfigurationDbMigration
    {
    }
}
