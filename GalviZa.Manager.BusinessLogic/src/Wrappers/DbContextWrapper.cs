/*
 * Exposes a DbContext's provider name and raw SQL queries behind an interface, and disposes the
 * context when the wrapper is disposed.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System;

namespace GalviZa.Manager.BusinessLogic.Wrappers;

public class DbContextWrapper : IDbContextWrapper
{
    private readonly DbContext dbContext;

    public DbContextWrapper(DbContext dbContext)
    {
        this.dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
    }

    public string ProviderName => this.dbContext.Database.ProviderName;

    /// <summary>
    /// Returns a deferred query that runs when enumerated; the parameters go to EF Core to fill the
    /// placeholders in the SQL.
    /// </summary>
    public IQueryable<TResult> SqlQueryRaw<TResult>(string sql, params object[] parameters) =>
        dbContext.Database.SqlQueryRaw<TResult>(sql, parameters);

    public void Dispose()
    {
        dbContext?.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        if (dbContext != null)
            await dbContext.DisposeAsync();
    }
}
