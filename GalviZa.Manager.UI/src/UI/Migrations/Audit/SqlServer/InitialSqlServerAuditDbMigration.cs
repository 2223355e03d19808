using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Audit.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerAuditDbContext))]
    [Migration("20261213112020_InitialSqlServerAuditDbMigration")]
    public partial class InitialSqlServerAuditDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Identity "1, 1" starts Id at 1 and adds 1 per insert. A rolled-back insert still
            // uses up its value. datetime2 stores no offset, so the DateTimeKind of a written
            // value is not kept. An nvarchar(max) column cannot be an index key column, so only Id
            // and When can be indexed here.
            migrationBuilder.CreateTable(
                name: "AuditEntries",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    When = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Source = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SubjectType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SubjectIdentifier = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SubjectName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Action = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ResourceType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ResourceIdentifier = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ResourceName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Succeeded = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuditEntries", x => x.Id);
                });

            // This index is not unique because entries can share a timestamp. It serves time-range
            // filters and ordering.
            migrationBuilder.CreateIndex(
                name: "IX_AuditEntries_When",
                table: "AuditEntries",
                column: "When");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index and key go with the table, and every audit row is lost.
            migrationBuilder.DropTable(
                name: "AuditEntries");
        }
    }
}
