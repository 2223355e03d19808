using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Configuration.Sqlite
{
    /// <inheritdoc />
    [DbContext(typeof(DuendeSqliteConfigurationDbContext))]
    [Migration("20240108111554_DuendeSqliteConfigurationMigration")]
    public partial class DuendeSqliteConfigurationMigration : Migration
    {
    }
}
