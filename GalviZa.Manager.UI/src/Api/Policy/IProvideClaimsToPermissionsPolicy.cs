/*
 * Supplies the access policy definition asynchronously; IAccessPolicyStore extends it with
 * updates.
 */
namespace GalviZa.Manager.Api.Policy
{
    using System.Threading.Tasks;
    using GalviZa.Manager.BusinessLogic.Entities.Configuration;

    public interface IProvideClaimsToPermissionsPolicy
    {
        Task<AccessPolicyDefinition> GetAccessPolicyDefinition();
    }
}
