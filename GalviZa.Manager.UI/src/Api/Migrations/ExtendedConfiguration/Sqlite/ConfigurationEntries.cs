/*
 * Creates the ConfigurationEntries table, which maps a non-null string Key to a nullable string
 * Value, and removes that table on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Api.Migrations.ExtendedConfiguration.Sqlite
{
    public partial class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ConfigurationEntries",
                columns: table => new
                {
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The primary key on Key means each setting name can be stored only once, so a
                    // second insert with the same Key fails.
                    table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored entry.
            migrationBuilder.DropTable(
                name: "ConfigurationEntries");
        }
    }
}
