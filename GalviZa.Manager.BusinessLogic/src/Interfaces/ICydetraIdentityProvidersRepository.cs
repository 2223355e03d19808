/*
 * Repository contract for identity provider entities keyed by scheme. Paged listing returns the
 * total count together with the page, and filters are optional, defaulting to null. Add, Update
 * and Delete return no result; Commit returns an IdentityResult that reports the save outcome.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces
{
    public interface ICydetraIdentityProvidersRepository
    {
        public Task<bool> IsValid();
        Task<Entities.CydetraIdentityProviderEntity> GetByScheme(string scheme);
        Task<(int Total, IEnumerable<Entities.CydetraIdentityProviderEntity> IdentityProviders)> Get(Pagination pagination, string scheme, string filters = null);
        Task Add(Entities.CydetraIdentityProviderEntity entity);
        Task Update(Entities.CydetraIdentityProviderEntity entity);
        Task Delete(string scheme);
        Task<Microsoft.AspNetCore.Identity.IdentityResult> Commit();
    }
}
