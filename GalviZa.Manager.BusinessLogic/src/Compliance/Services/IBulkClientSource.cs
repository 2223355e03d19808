using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <summary>
/// A normalised view of a single client suitable for DTO projection and filtering.
/// </summary>
/// <typeparam name="TClient">The underlying typed client.</typeparam>
public sealed record BulkClientEntry<TClient>(
    string ClientId,
    string ClientName,
    ClientTypeGrouping ClientType,
    bool IsHidden,
    bool IsReserved,
    TClient Client,
    string? Id = null,
    RuleSetRef? ClientRuleSetSelection = null);

/// <summary>
/// Provides access to all clients for bulk compliance operations.
/// This leg does not paginate.
/// </summary>
public interface IBulkClientSource<TClient>
{
    /// <summary>
    /// Returns all clients.
    /// </summary>
    Task<IReadOnlyList<BulkClientEntry<TClient>>> GetAllClientsAsync();
}
