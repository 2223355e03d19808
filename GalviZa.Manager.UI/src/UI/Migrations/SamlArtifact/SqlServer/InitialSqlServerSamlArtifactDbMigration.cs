using System;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.SamlArtifact.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerSamlArtifactDbContext))]
    [Migration("20261213112049_InitialSqlServerSamlArtifactDbMigration")]
    public partial class InitialSqlServerSamlArtifactDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // nvarchar(200) keeps the primary key at 400 bytes at most, under SQL Server's
            // 900-byte limit. datetime2 stores no offset, so DateTime values read back carry Kind
            // Unspecified.
            migrationBuilder.CreateTable(
                name: "SamlArtifacts",
                columns: table => new
                {
                    Key = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    EntityId = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    MessageType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Expiration = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Key is supplied by the caller, and inserting a duplicate Key fails on this
                    // constraint.
                    table.PrimaryKey("PK_SamlArtifacts", x => x.Key);
                });

            migrationBuilder.CreateIndex(
                name: "IX_SamlArtifacts_Expiration",
                table: "SamlArtifacts",
                column: "Expiration");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its Expiration index.
            migrationBuilder.DropTable(
                name: "SamlArtifacts");
        }
    }
}
