/*
 * Declares a repository of extended identity resources keyed by string, adding a lookup by
 * identity resource name.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    public interface IExtendedIdentityResourceRepository : IRepository<ExtendedIdentityResource, string>
    {
        Task<ExtendedIdentityResource> GetByIdentityResourceName(string identityResourceName);
    }
}
