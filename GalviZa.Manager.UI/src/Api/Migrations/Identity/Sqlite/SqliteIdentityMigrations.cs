using GalviZa.Manager.Api.Migrations.Identity.Sqlite;
using GalviZa.Manager.BusinessLogic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace GalviZa.Manager.Api.Migrations.Identity.Sqlite
{
    [DbContext(typeof(SqliteIdentityDbContext))]
    [Migration("20220112115646_SqliteIdentityMigrations")]
    public partial class SqliteIdentityMigrations : Migration
    {
    }
}
