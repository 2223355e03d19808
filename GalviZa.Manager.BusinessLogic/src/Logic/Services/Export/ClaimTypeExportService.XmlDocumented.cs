/*
 * Exports claim types as import/export DTOs, either every stored claim type or only those whose
 * names match a requested list. Both public methods go through one private helper that loads all
 * claim types from the store created in the constructor, applies an optional filter and maps the
 * result through the export mapper. Names are compared after upper-invariant normalization on both
 * sides, so case differences do not block a match.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

/// <summary>
/// Service for exporting ClaimTypes.
/// </summary>
public class ClaimTypeExportService : IClaimTypesExportService
{
    private readonly ISSOClaimTypeStore claimTypeManagement;
    private readonly IExportClientMapper exportClientMapper;
    private readonly UpperInvariantLookupNormalizer normalizer;

    /// <summary>
    /// Initialises a new instance of the <see cref="ClaimTypeExportService"/> class.
    /// </summary>
    /// <param name="storeFactory">The store factory.</param>
    /// <param name="exportClientMapper">The mapper responsible for performing object to DTO mappings.</param>
    public ClaimTypeExportService(ISSOStoreFactory storeFactory, IExportClientMapper exportClientMapper)
    {
        ArgumentNullException.ThrowIfNull(storeFactory);
        normalizer = new UpperInvariantLookupNormalizer();
        this.exportClientMapper = exportClientMapper ?? throw new ArgumentNullException(nameof(exportClientMapper));
        claimTypeManagement = storeFactory.CreateClaimTypeStore();
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<ImportExportClaimType>> GetSelectedClaimTypes(IEnumerable<string> claimTypes)
    {
        if (claimTypes == null)
        {
            throw new ArgumentNullException();
        }

        // Requested names are normalized once up front, and an empty request returns early without
        // querying the store.
        string[] enumeratedClaimTypes = claimTypes.Select(ct => this.normalizer.NormalizeName(ct)).ToArray();
        if (enumeratedClaimTypes.Length == 0)
        {
            return Array.Empty<ImportExportClaimType>();
        }

        // Filtering runs in memory over every stored claim type; for example, a request for
        // "email" becomes "EMAIL" and matches a stored "Email".
        return await GetClaimTypes(x =>
            x.Where(claimType => enumeratedClaimTypes.Contains(this.normalizer.NormalizeName(claimType.Name))));
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<ImportExportClaimType>> GetAllClaimTypes() => await GetClaimTypes();

    private async Task<IEnumerable<ImportExportClaimType>> GetClaimTypes(Func<IEnumerable<ISSOClaimType>, IEnumerable<ISSOClaimType>>? filter = null)
    {
        var claimTypes = await this.claimTypeManagement.GetAllClaimTypes();
        if (filter != null)
        {
            claimTypes = filter(claimTypes);
        }

        // ToList forces the filter and the mapping to run here instead of when the caller
        // enumerates the result.
        return this.exportClientMapper.MapClaimTypes(claimTypes).ToList();
    }
}
