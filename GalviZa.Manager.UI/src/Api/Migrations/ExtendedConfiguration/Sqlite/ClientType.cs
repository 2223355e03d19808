/*
 * Adds a nullable integer ClientType column to the ExtendedClients table on upgrade and drops it
 * on rollback, so Up and Down undo each other.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviZa.Manager.Api.Migrations.ExtendedConfiguration.Sqlite
{
    public partial class ClientType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "ClientType",
                table: "ExtendedClients",
                nullable: true);
        }

        /// <summary>
        /// Rolling back discards any ClientType values already stored.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ClientType",
                table: "ExtendedClients");
        }
    }
}
