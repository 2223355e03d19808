using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    /// <summary>
    /// Extended metadata for an ApiResource, with a string key, that can also be looked up by the
    /// resource's name.
    /// </summary>
    public interface IExtendedApiResourceRepository : IRepository<ExtendedApiResource, string>
    {
        /// <summary>
        /// Gets the by the ApiResource name.
        /// </summary>
        /// <param name="apiResourceName">Name of the ApiResource.</param>
        Task<ExtendedApiResource> GetByApiResourceName(string apiResourceName);
    }
}
