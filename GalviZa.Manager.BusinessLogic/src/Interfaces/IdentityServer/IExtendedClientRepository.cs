using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    /// <summary>
    /// Extended client data with a string key. Lookup works by client id or by a client name that
    /// must already be normalized.
    /// </summary>
    public interface IExtendedClientRepository : IRepository<ExtendedClient, string>
    {
        /// <summary>
        /// Gets the by Client Id.
        /// </summary>
        /// <param name="clientid">The Client ID.</param>
        Task<ExtendedClient> GetByClientId(string clientid);

        /// <summary>
        /// Gets the by normalized client name.
        /// </summary>
        /// <param name="normalizedClientName">Name of the normalized client.</param>
        Task<ExtendedClient> GetByNormalizedClientName(string normalizedClientName);
    }
}
