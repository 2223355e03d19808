using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <summary>
/// A no-op implementation of IBulkClientSource that returns an empty list.
/// Used as a default registration that applications can override.
/// </summary>
public class NullBulkClientSource<TClient> : IBulkClientSource<TClient>
{
    /// <summary>
    /// Returns a completed task holding an empty list, so callers iterate nothing instead of
    /// receiving null.
    /// </summary>
    public Task<IReadOnlyList<BulkClientEntry<TClient>>> GetAllClientsAsync()
        => Task.FromResult<IReadOnlyList<BulkClientEntry<TClient>>>(Array.Empty<BulkClientEntry<TClient>>());
}
