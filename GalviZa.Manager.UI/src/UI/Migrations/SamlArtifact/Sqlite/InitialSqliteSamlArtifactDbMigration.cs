using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.SamlArtifact.Sqlite
{
    /// <inheritdoc />
    [DbContext(typeof(SqliteSamlArtifactDbContext))]
    [Migration("20261213112046_InitialSqliteSamlArtifactDbMigration")]
    public partial class InitialSqliteSamlArtifactDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // DateTime columns are TEXT in SQLite. SQLite does not enforce the length limits on
            // Key, EntityId and MessageType; only the EF model does.
            migrationBuilder.CreateTable(
                name: "SamlArtifacts",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    EntityId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    MessageType = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Expiration = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SamlArtifacts", x => x.Key);
                });

            // Expiration is TEXT, so this index sorts by string comparison. Range queries follow
            // time order only while all values share one fixed-width format.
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
