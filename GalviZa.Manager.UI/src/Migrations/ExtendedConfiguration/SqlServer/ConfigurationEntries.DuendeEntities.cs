/*
 * Creates the ConfigurationEntries table, a string-keyed key/value store, and drops it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    public partial class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key is nvarchar(450) rather than max because SQL Server cannot index an
            // nvarchar(max) column, and 450 characters (900 bytes) fit within the index key size
            // limit.
            migrationBuilder.CreateTable(
                name: "ConfigurationEntries",
                columns: table => new
                {
                    Key = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key makes each Key unique, so inserting a duplicate key fails.
                    table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards all stored entries.
            migrationBuilder.DropTable(
                name: "ConfigurationEntries");
        }
    }
}
