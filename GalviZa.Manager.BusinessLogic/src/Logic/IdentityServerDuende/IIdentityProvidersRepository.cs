/*
 * Repository over Duende EntityFramework IdentityProvider entities, keyed by scheme: lookup, paged
 * search returning a total beside the results, and add, update and delete.
 */
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public interface IIdentityProvidersRepository
{
    Task<IdentityProvider> GetByScheme(string scheme);
    /// <summary>
    /// filters defaults to null, so callers may pass only pagination and scheme.
    /// </summary>
    Task<(int Total, IEnumerable<IdentityProvider> Results)> Get(Pagination pagination, string scheme,
        string? filters = null);

    Task Add(IdentityProvider entity);
    Task Update(IdentityProvider entity);
    Task Delete(string scheme);
}
