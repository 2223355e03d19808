using System.Globalization;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Stores;

/// <summary>
/// Keeps the access policy in the console's settings (key "policy"). Each change is stamped with a
/// new version, and the platform store brings the console API scope's user claims into line with
/// the claim types the policy names.
/// </summary>
public abstract class AccessPolicyStore : IAccessPolicyStore
{
    private const string PolicyKey = "policy";

    private readonly IAdminUIConfigurationRepository configurationRepository;
    private readonly ISerializer<AccessPolicyDefinition> serializer;
    private readonly TimeProvider timeProvider;

    protected AccessPolicyStore(IAdminUIConfigurationRepository configurationRepository, ISerializer<AccessPolicyDefinition> serializer,
        TimeProvider timeProvider)
    {
        this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public bool IsReadOnly => false;

    /// <summary>
    /// The stored policy; an empty one when none is stored yet.
    /// </summary>
    public async Task<AccessPolicyDefinition> GetAccessPolicyDefinition()
    {
        var entry = await configurationRepository.GetValue(PolicyKey);
        return string.IsNullOrEmpty(entry?.Value)
            ? new AccessPolicyDefinition()
            : serializer.Deserialize(entry.Value);
    }

    public async Task<AccessPolicyDefinition> UpdateAccessPolicy(AccessPolicyDefinition updatedPolicyClaims)
    {
        ArgumentNullException.ThrowIfNull(updatedPolicyClaims);

        updatedPolicyClaims.PolicyClaims ??= new List<PolicyClaim>();
        updatedPolicyClaims.Version = timeProvider.GetUtcNow().UtcDateTime.ToString(CultureInfo.InvariantCulture);

        await UpdateAdminUiScopeClaims(updatedPolicyClaims.PolicyClaims.Select(x => x.Type).Distinct());

        var result = await configurationRepository.SetValue(PolicyKey, serializer.Serialize(updatedPolicyClaims));
        if (!result.Succeeded)
        {
            throw new AccessPolicyStoreException(result.ToString());
        }

        return updatedPolicyClaims;
    }

    /// <summary>
    /// Makes the console API scope carry the given claim types.
    /// </summary>
    protected abstract Task UpdateAdminUiScopeClaims(IEnumerable<string> claimTypes);
}
