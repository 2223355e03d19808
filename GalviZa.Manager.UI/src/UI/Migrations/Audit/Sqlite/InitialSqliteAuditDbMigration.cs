using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Audit.Sqlite
{
    /// <inheritdoc />
    [DbContext(typeof(SqliteAuditDbContext))]
    [Migration("20261213112017_InitialSqliteAuditDbMigration")]
    public partial class InitialSqliteAuditDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // An INTEGER primary key with AUTOINCREMENT never reuses the id of a deleted row.
            // DateTime values are stored as TEXT, so filters and sorting on When compare strings.
            // These follow time order only while every value is written in the same layout.
            // Succeeded is stored as INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "AuditEntries",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    When = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: false),
                    SubjectType = table.Column<string>(type: "TEXT", nullable: true),
                    SubjectIdentifier = table.Column<string>(type: "TEXT", nullable: true),
                    SubjectName = table.Column<string>(type: "TEXT", nullable: true),
                    Action = table.Column<string>(type: "TEXT", nullable: false),
                    ResourceType = table.Column<string>(type: "TEXT", nullable: false),
                    ResourceIdentifier = table.Column<string>(type: "TEXT", nullable: true),
                    ResourceName = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Succeeded = table.Column<bool>(type: "INTEGER", nullable: false)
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
            // The index goes with the table, and every audit row is lost.
            migrationBuilder.DropTable(
                name: "AuditEntries");
        }
    }
}
