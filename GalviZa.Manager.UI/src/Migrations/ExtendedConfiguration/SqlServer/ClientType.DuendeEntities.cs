/*
 * Adds a nullable integer ClientType column to the ExtendedClients table, and drops it again on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Migrations.ExtendedConfiguration.SqlServer
{
    public partial class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored ClientType values.
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }
    }
}
