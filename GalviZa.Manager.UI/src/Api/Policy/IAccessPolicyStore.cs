/*
 * Adds an asynchronous update to the read-only access policy contract; the update returns a policy
 * definition.
 */
namespace GalviZa.Manager.Api.Policy
{
    using System.Threading.Tasks;
    using GalviZa.Manager.BusinessLogic.Entities.Configuration;

    public interface IAccessPolicyStore : IProvideClaimsToPermissionsPolicy
    {
        Task<AccessPolicyDefinition> UpdateAccessPolicy(AccessPolicyDefinition updatedPolicyClaims);
    }
}
