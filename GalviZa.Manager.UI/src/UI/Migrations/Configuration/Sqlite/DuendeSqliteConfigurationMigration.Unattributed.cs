#pragma warning disable CS8981

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Configuration.Sqlite
{
    public partial class DuendeSqliteConfigurationMigration : Migration
    {
    }
}
