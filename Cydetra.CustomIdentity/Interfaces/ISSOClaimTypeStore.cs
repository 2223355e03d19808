namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// Reads and writes the claim types of the identity store.
/// </summary>
public interface ISSOClaimTypeStore
{
    Task<ISSOClaimType> CreateClaimType(ISSOClaimType claimType);

    Task DeleteClaimType(ISSOClaimType claimType);

    Task<IEnumerable<ISSOClaimType>> GetAllClaimTypes();

    Task<ISSOClaimType> UpdateClaimType(ISSOClaimType claimType);

    Task<IEnumerable<ISSOClaimType>> BulkUpdateClaimTypes(IEnumerable<ISSOClaimType> claimTypesToUpdate);

    Task<IEnumerable<ISSOClaimType>> BulkCreateClaimTypes(IEnumerable<ISSOClaimType> claimTypesToAdd);
}
