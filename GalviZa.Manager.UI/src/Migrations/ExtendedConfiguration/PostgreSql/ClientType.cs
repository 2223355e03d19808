/*
 * Adds an integer ClientType column to the ExtendedClients table, and drops it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.PostgreSql
{
    public partial class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows already in ExtendedClients get null and need no
            // default value.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }
    }
}
