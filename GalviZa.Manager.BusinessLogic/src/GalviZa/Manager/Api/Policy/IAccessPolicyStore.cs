using GalviZa.Manager.BusinessLogic.Entities.Configuration;

namespace GalviZa.Manager.Api.Policy;

/// <summary>
/// Adds write access to the read-only policy lookup; the updated definition is returned to the
/// caller.
/// </summary>
public interface IAccessPolicyStore : IProvideClaimsToPermissionsPolicy
{
    Task<AccessPolicyDefinition> UpdateAccessPolicy(AccessPolicyDefinition updatedPolicyClaims);

    /// <summary>
    /// True when the policy cannot be changed through this store.
    /// </summary>
    bool IsReadOnly { get; }
}

/// <summary>
/// Read-only view of the access policy, for consumers that only map claims to permissions.
/// </summary>
public interface IProvideClaimsToPermissionsPolicy
{
    Task<AccessPolicyDefinition> GetAccessPolicyDefinition();
}
