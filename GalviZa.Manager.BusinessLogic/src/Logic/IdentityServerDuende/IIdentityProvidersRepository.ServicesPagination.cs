/*
 * Storage contract for identity providers, keyed by scheme. It covers lookup, a paged search, and
 * add, update and delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public interface IIdentityProvidersRepository
    {
        Task<IdentityProvider> GetByScheme(string scheme);

        /// <summary>
        /// The tuple returns the overall total next to the items of one page, so callers can work
        /// out paging. The filters argument is optional and defaults to null.
        /// </summary>
        Task<(int total, IEnumerable<IdentityProvider> items)> Get(Pagination pagination, string scheme,
            string filters = null);

        Task Add(IdentityProvider entity);

        Task Update(IdentityProvider entity);

        Task Delete(string scheme);
    }
}
