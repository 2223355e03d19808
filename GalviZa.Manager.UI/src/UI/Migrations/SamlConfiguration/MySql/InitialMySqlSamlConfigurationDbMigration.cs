using Microsoft.EntityFrameworkCore.Metadata;
using GalviZa.Manager.UI.Configurations.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.SamlConfiguration.MySql
{
    /// <inheritdoc />
    [DbContext(typeof(MySqlSamlConfigurationDbContext))]
    [Migration("20261213112038_InitialMySqlSamlConfigurationDbMigration")]
    public partial class InitialMySqlSamlConfigurationDbMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Makes utf8mb4 the database default, so tables created later without their own
            // charset still get full 4-byte Unicode.
            migrationBuilder.AlterDatabase()
                .Annotation("MySql:CharSet", "utf8mb4");

            // ServiceProviders is created first because every other table in this migration holds
            // a foreign key to it. The nullable bool columns have three states, and null is stored
            // separately from false.
            migrationBuilder.CreateTable(
                name: "ServiceProviders",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    EntityId = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    EncryptionCertificate = table.Column<byte[]>(type: "longblob", nullable: true),
                    SignAssertions = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    EncryptAssertions = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    RequireSamlMessageDestination = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    AllowIdpInitiatedSso = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    RequireAuthenticationRequestsSigned = table.Column<bool>(type: "tinyint(1)", nullable: true),
                    NameIdentifierFormat = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    ArtifactDeliveryBindingType = table.Column<string>(type: "varchar(200)", maxLength: 200, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    RequireSignedArtifactResponses = table.Column<bool>(type: "tinyint(1)", nullable: true),
                    RequireSignedArtifactResolveRequests = table.Column<bool>(type: "tinyint(1)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviders", x => x.Id);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            // Binding and Location at 2000 utf8mb4 characters can take up to 8000 bytes each, so
            // indexing either one whole would exceed InnoDB's 3072-byte key limit. Nothing here
            // makes Index or IsDefault unique within one provider.
            migrationBuilder.CreateTable(
                name: "ServiceProviderArtifactResolutionServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Binding = table.Column<string>(type: "varchar(2000)", maxLength: 2000, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Location = table.Column<string>(type: "varchar(2000)", maxLength: 2000, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderArtifactResolutionServices", x => x.Id);
                    // Deleting a ServiceProvider also deletes its rows here. MySQL limits
                    // identifiers to 64 characters. "FK_" (3) + table name (41) + "_" +
                    // "ServiceProviders" (16) + "_" comes to 62, leaving room for one letter and
                    // the '~'. Any later migration that touches this key must use the cut name
                    // exactly.
                    table.ForeignKey(
                        name: "FK_ServiceProviderArtifactResolutionServices_ServiceProviders_S~",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            migrationBuilder.CreateTable(
                name: "ServiceProviderAssertionConsumerServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Binding = table.Column<string>(type: "varchar(2000)", maxLength: 2000, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Location = table.Column<string>(type: "varchar(2000)", maxLength: 2000, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderAssertionConsumerServices", x => x.Id);
                    // Removing a provider cascades to its assertion consumer services. This name
                    // is cut to 64 characters the same way.
                    table.ForeignKey(
                        name: "FK_ServiceProviderAssertionConsumerServices_ServiceProviders_Se~",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            // No uniqueness is set on the claim types, so one provider can map the same
            // OriginalClaimType more than once.
            migrationBuilder.CreateTable(
                name: "ServiceProviderClaimMappings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    OriginalClaimType = table.Column<string>(type: "varchar(250)", maxLength: 250, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    NewClaimType = table.Column<string>(type: "varchar(250)", maxLength: 250, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderClaimMappings", x => x.Id);
                    // Claim mappings are deleted together with their provider.
                    table.ForeignKey(
                        name: "FK_ServiceProviderClaimMappings_ServiceProviders_ServiceProvide~",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            migrationBuilder.CreateTable(
                name: "ServiceProviderSignCertificates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Certificate = table.Column<byte[]>(type: "longblob", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderSignCertificates", x => x.Id);
                    // Sign certificates are deleted with their provider. Certificate is required
                    // here, unlike the provider's optional EncryptionCertificate.
                    table.ForeignKey(
                        name: "FK_ServiceProviderSignCertificates_ServiceProviders_ServiceProv~",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            migrationBuilder.CreateTable(
                name: "ServiceProviderSingleLogoutServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    Binding = table.Column<string>(type: "varchar(2000)", maxLength: 2000, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Location = table.Column<string>(type: "varchar(2000)", maxLength: 2000, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    ServiceProviderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviderSingleLogoutServices", x => x.Id);
                    // Single logout services also cascade on provider deletion. The name is cut at
                    // 64 characters.
                    table.ForeignKey(
                        name: "FK_ServiceProviderSingleLogoutServices_ServiceProviders_Service~",
                        column: x => x.ServiceProviderId,
                        principalTable: "ServiceProviders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                })
                .Annotation("MySql:CharSet", "utf8mb4");

            // InnoDB needs an index on every foreign key column and would add one itself. Creating
            // them here fixes their names.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderArtifactResolutionServices_ServiceProviderId",
                table: "ServiceProviderArtifactResolutionServices",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderAssertionConsumerServices_ServiceProviderId",
                table: "ServiceProviderAssertionConsumerServices",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderClaimMappings_ServiceProviderId",
                table: "ServiceProviderClaimMappings",
                column: "ServiceProviderId");

            // A second provider with the same EntityId fails on insert. At 4 bytes a character,
            // this key takes up to 800 bytes.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviders_EntityId",
                table: "ServiceProviders",
                column: "EntityId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderSignCertificates_ServiceProviderId",
                table: "ServiceProviderSignCertificates",
                column: "ServiceProviderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceProviderSingleLogoutServices_ServiceProviderId",
                table: "ServiceProviderSingleLogoutServices",
                column: "ServiceProviderId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Child tables are dropped before ServiceProviders. Dropping ServiceProviders first
            // would fail on the foreign keys that still reference it.
            migrationBuilder.DropTable(
                name: "ServiceProviderArtifactResolutionServices");

            migrationBuilder.DropTable(
                name: "ServiceProviderAssertionConsumerServices");

            migrationBuilder.DropTable(
                name: "ServiceProviderClaimMappings");

            migrationBuilder.DropTable(
                name: "ServiceProviderSignCertificates");

            migrationBuilder.DropTable(
                name: "ServiceProviderSingleLogoutServices");

            migrationBuilder.DropTable(
                name: "ServiceProviders");
        }
    }
}
