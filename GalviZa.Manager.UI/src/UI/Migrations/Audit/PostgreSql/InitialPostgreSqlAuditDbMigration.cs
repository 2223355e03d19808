using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Audit.PostgreSql
{
    /// <inheritdoc />
    [DbContext(typeof(PostgreSqlAuditDbContext))]
    [Migration("20261213112027_InitialPostgreSqlAuditDbMigration")]
    public partial class InitialPostgreSqlAuditDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AuditEntries has one bigint key fed by a sequence (SerialColumn). Ids never repeat,
            // but gaps appear when an insert rolls back. Only Id and When are indexed, so a filter
            // on any text column scans the whole table.
            migrationBuilder.CreateTable(
                name: "AuditEntries",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    When = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Source = table.Column<string>(type: "text", nullable: false),
                    SubjectType = table.Column<string>(type: "text", nullable: true),
                    SubjectIdentifier = table.Column<string>(type: "text", nullable: true),
                    SubjectName = table.Column<string>(type: "text", nullable: true),
                    Action = table.Column<string>(type: "text", nullable: false),
                    ResourceType = table.Column<string>(type: "text", nullable: false),
                    ResourceIdentifier = table.Column<string>(type: "text", nullable: true),
                    ResourceName = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Succeeded = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuditEntries", x => x.Id);
                });

            // This index is not unique because many entries can share one timestamp. It serves
            // time-range filters and newest-first listing.
            migrationBuilder.CreateIndex(
                name: "IX_AuditEntries_When",
                table: "AuditEntries",
                column: "When");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its key and the When index, and every audit row is
            // lost.
            migrationBuilder.DropTable(
                name: "AuditEntries");
        }
    }
}
