using GalviZa.Shared.DbContexts;
using GalviZa.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Shared;

/// <summary>
/// The data protection key context on each engine, over DataProtectionConnectionString (else
/// IdentityServerConnectionString): dependency injection makes them from the configuration when
/// keys are persisted to the database, design-time factories and static maps from either form.
/// </summary>
public class SqlServerDataProtectionKeyDbContext : DataProtectionKeyDbContext
{
    /// <summary>
    /// The ?? falls back only when the key is absent. An empty or blank
    /// DataProtectionConnectionString is used as it stands, unlike the PostgreSQL context.
    /// </summary>
    public SqlServerDataProtectionKeyDbContext(IConfiguration configuration)
        : this(configuration["DataProtectionConnectionString"] ?? configuration["IdentityServerConnectionString"])
    {
    }

    /// <summary>
    /// Skips the configuration lookup. The string is passed straight to the SQL Server provider.
    /// </summary>
    public SqlServerDataProtectionKeyDbContext(string connectionString)
        : base(DbContextOptionsFactory<SqlServerDataProtectionKeyDbContext>.CreateSqlServer(connectionString))
    {
    }
}

public class SqliteDataProtectionKeyDbContext : DataProtectionKeyDbContext
{
    public SqliteDataProtectionKeyDbContext(IConfiguration configuration)
        : this(configuration["DataProtectionConnectionString"] ?? configuration["IdentityServerConnectionString"])
    {
    }

    public SqliteDataProtectionKeyDbContext(string connectionString)
        : base(DbContextOptionsFactory<SqliteDataProtectionKeyDbContext>.CreateSqlite(connectionString))
    {
    }
}

public class MySqlDataProtectionKeyDbContext : DataProtectionKeyDbContext
{
    public MySqlDataProtectionKeyDbContext(IConfiguration configuration)
        : this(configuration["DataProtectionConnectionString"] ?? configuration["IdentityServerConnectionString"])
    {
    }

    public MySqlDataProtectionKeyDbContext(string connectionString)
        : base(DbContextOptionsFactory<MySqlDataProtectionKeyDbContext>.CreateMySql(connectionString))
    {
    }
}

public class PostgreSqlDataProtectionKeyDbContext : DataProtectionKeyDbContext
{
    /// <summary>
    /// Goes through the shared resolver, so a blank DataProtectionConnectionString also falls back
    /// to IdentityServerConnectionString.
    /// </summary>
    public PostgreSqlDataProtectionKeyDbContext(IConfiguration configuration)
        : this(configuration.ResolvePostgreSqlConnectionString("DataProtectionConnectionString"))
    {
    }

    public PostgreSqlDataProtectionKeyDbContext(string connectionString)
        : base(DbContextOptionsFactory<PostgreSqlDataProtectionKeyDbContext>.CreatePostgreSql(connectionString))
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // Applied after the base model is built. Integer identity keys become serial columns
        // instead of PostgreSQL identity columns.
        modelBuilder.UseSerialColumns();
    }
}
