using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.SamlArtifact.MySql
{
    /// <inheritdoc />
    [DbContext(typeof(MySqlSamlArtifactDbContext))]
    [Migration("20261213112053_InitialMySqlSamlArtifactDbMigration")]
    public partial class InitialMySqlSamlArtifactDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // utf8mb4 is MySQL's full Unicode charset, at up to 4 bytes a character. The same
            // charset is repeated on each text column and on the table.
            migrationBuilder.AlterDatabase()
                .Annotation("MySql:CharSet", "utf8mb4");

            // The caller supplies Key, and at 4 bytes a character the 200-character key can need
            // 800 bytes of index. datetime(6) keeps microseconds but no time zone.
            migrationBuilder.CreateTable(
                name: "SamlArtifacts",
                columns: table => new
                {
                    Key = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    EntityId = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    MessageType = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Message = table.Column<string>(type: "longtext", nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    CreationTime = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    Expiration = table.Column<DateTime>(type: "datetime(6)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SamlArtifacts", x => x.Key);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            // Expiration is required here, so every artifact appears in this index.
            migrationBuilder.CreateIndex(
                name: "IX_SamlArtifacts_Expiration",
                table: "SamlArtifacts",
                column: "Expiration");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SamlArtifacts");
        }
    }
}
