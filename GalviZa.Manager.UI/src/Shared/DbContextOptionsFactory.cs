using Microsoft.EntityFrameworkCore;

namespace GalviZa.Shared.DbContexts;

/// <summary>
/// Builds a context's options for one engine from a connection string, for the contexts that are
/// made outside dependency injection (design-time factories, per-engine contexts).
/// </summary>
public static class DbContextOptionsFactory<TContext> where TContext : DbContext
{
    public static DbContextOptions<TContext> CreateSqlServer(string connectionString) =>
        new DbContextOptionsBuilder<TContext>().UseSqlServer(connectionString).Options;

    public static DbContextOptions<TContext> CreateSqlite(string connectionString) =>
        new DbContextOptionsBuilder<TContext>().UseSqlite(connectionString).Options;

    public static DbContextOptions<TContext> CreateMySql(string connectionString) =>
        new DbContextOptionsBuilder<TContext>().UseMySql(connectionString, new MySqlServerVersion(new Version(5, 6, 49))).Options;

    public static DbContextOptions<TContext> CreatePostgreSql(string connectionString) =>
        new DbContextOptionsBuilder<TContext>().UseNpgsql(connectionString).Options;
}
