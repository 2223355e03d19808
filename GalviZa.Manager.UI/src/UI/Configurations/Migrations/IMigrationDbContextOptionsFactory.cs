/*
 * Builds EF Core DbContextOptions for a given context type from a DbConnection that the caller
 * obtains through a supplied connection-factory callback.
 */
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;

namespace GalviZa.Manager.UI.Configurations.Migrations;

public interface IMigrationDbContextOptionsFactory<TContext> where TContext : DbContext
{
    DbContextOptions<TContext> Create(Func<IBaseDatabaseConnectionFactory, DbConnection> getConnection);
}
