using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviZa.Manager.UI.Migrations.Configuration.Sqlite;

/// <inheritdoc />
public partial class DuendeSqliteConfigurationMigration : Microsoft.EntityFrameworkCore.Migrations.Migration
{

}
