/*
 * Exports claim types from the SSO claim-type store, either all of them or only those whose names
 * match a requested set, as import/export records built by the export mapper. Both public methods
 * go through one private reader. It loads the full store list, optionally narrows it in memory
 * with a filter, and maps the result into a list.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class ClaimTypeExportService : IClaimTypesExportService
{
    private readonly ISSOClaimTypeStore claimTypeManagement;
    private readonly IExportClientMapper exportClientMapper;
    /// <summary>
    /// Upper-cases names with the invariant culture, so requested names are matched against stored
    /// names without regard to case.
    /// </summary>
    private readonly UpperInvariantLookupNormalizer normalizer;

    public ClaimTypeExportService(ISSOStoreFactory storeFactory, IExportClientMapper exportClientMapper)
    {
        ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
        normalizer = new UpperInvariantLookupNormalizer();
        this.exportClientMapper =
            exportClientMapper ?? throw new ArgumentNullException(nameof(exportClientMapper));
        claimTypeManagement = storeFactory.CreateClaimTypeStore();
    }
    public async Task<IEnumerable<ImportExportClaimType>> GetSelectedClaimTypes(IEnumerable<string> claimTypes)
    {
        if (claimTypes == null)
        {
            throw new ArgumentNullException();
        }

        // Requested names are normalized once and materialized, so the filter below compares
        // against a fixed array; for example a request for "email" becomes "EMAIL" and matches a
        // stored "Email".
        var enumeratedClaimTypes = claimTypes.Select(ct => normalizer.NormalizeName(ct)).ToArray();
        // An empty request returns at once without reading the store.
        if (enumeratedClaimTypes.Length == 0)
        {
            return Array.Empty<ImportExportClaimType>();
        }
        return await GetClaimTypes(x =>
            x.Where(claimType => enumeratedClaimTypes.Contains(normalizer.NormalizeName(claimType.Name))));
    }

    public async Task<IEnumerable<ImportExportClaimType>> GetAllClaimTypes()
    {
        return await GetClaimTypes();
    }

    private async Task<IEnumerable<ImportExportClaimType>> GetClaimTypes(
        Func<IEnumerable<ISSOClaimType>, IEnumerable<ISSOClaimType>>? filter = null)
    {
        var claimTypes = await claimTypeManagement.GetAllClaimTypes();
        // Without a filter every stored claim type is mapped; the filter runs only after the whole
        // list has been loaded.
        if (filter != null)
        {
            claimTypes = filter(claimTypes);
        }
        return exportClientMapper.MapClaimTypes(claimTypes).ToList();
    }
}
