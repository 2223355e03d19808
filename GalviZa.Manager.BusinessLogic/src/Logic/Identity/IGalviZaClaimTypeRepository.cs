/*
 * Claim-type repository contract: lookup by name, key or partial name, filtered lists of
 * user-editable, required and reserved types, a count, and single and bulk writes.
 */
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Identity;

public interface IGalviZaClaimTypeRepository
{
    Task<GalviZaClaimType> GetByName(string name);
    Task<List<GalviZaClaimType>> GetContainsName(string name);
    Task<List<GalviZaClaimType>> GetUserEditableClaimTypes();
    Task<List<GalviZaClaimType>> GetRequiredClaimTypes();
    Task<List<GalviZaClaimType>> GetReservedClaimTypes();
    Task Add(GalviZaClaimType entity);
    Task BulkAdd(List<GalviZaClaimType> claimTypeList);
    Task<int> Count();
    Task Delete(GalviZaClaimType entity);
    Task<IEnumerable<GalviZaClaimType>> GetAll();
    Task<GalviZaClaimType> GetByKey(string key);
    Task Update(GalviZaClaimType entity);
    /// <summary>
    /// Batch lookup of several names in one call instead of repeated GetByName calls.
    /// </summary>
    Task<List<GalviZaClaimType>> GetRangeNames(IEnumerable<string> claimTypeNames);
}
