/*
 * Creates the ConfigurationEntries table of string key/value pairs, keyed by Key, and drops it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    public partial class ConfigurationEntries : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Value may be null, but Key may not, because Key is the primary key.
            migrationBuilder.CreateTable(
                name: "ConfigurationEntries",
                columns: table => new
                {
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Because Key is the primary key, each key is unique and inserting a duplicate
                    // fails.
                    table.PrimaryKey("PK_ConfigurationEntries", x => x.Key);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored entry.
            migrationBuilder.DropTable(
                name: "ConfigurationEntries");
        }
    }
}
