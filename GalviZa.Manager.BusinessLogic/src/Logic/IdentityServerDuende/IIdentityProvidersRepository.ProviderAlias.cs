/*
 * Persistence contract for Duende identity providers, keyed by scheme. The alias names the Duende
 * EF entity, and Get returns an unnamed (count, items) tuple for one page.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Duende.IdentityServer.EntityFramework.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using IdentityServerIdentityProvider = Duende.IdentityServer.EntityFramework.Entities.IdentityProvider;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public interface IIdentityProvidersRepository
{
    Task<IdentityServerIdentityProvider> GetByScheme(string scheme);
    Task<(int, IEnumerable<IdentityServerIdentityProvider>)> Get(Pagination pagination, string scheme, string filters = null);
    Task Add(IdentityServerIdentityProvider entity);
    Task Update(IdentityServerIdentityProvider entity);
    Task Delete(string scheme);
}
