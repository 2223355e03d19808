/*
 * Database wrapper exposing the provider name and raw SQL queries, disposable both synchronously
 * and asynchronously.
 */
using System.Linq;

namespace GalviZa.Manager.BusinessLogic.Wrappers;
public interface IDbContextWrapper : IDisposable, IAsyncDisposable
{
    string ProviderName { get; }
    IQueryable<TResult> SqlQueryRaw<TResult>(string sql, params object[] parameters);
}
