using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServer
{
    /// <summary>
    /// Repository for WS-Federation relying parties with a string key. One lookup returns the party
    /// together with its extended client.
    /// </summary>
    public interface IRelyingPartyRepository : IRepository<RelyingParty, string>
    {
        /// <summary>
        /// Gets the by key including extended client.
        /// </summary>
        /// <param name="key">The key.</param>
        Task<GetRelyingPartyResult> GetByKeyKeyWithExtendedClient(string key);
    }
}
