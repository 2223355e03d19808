/*
 * Declares storage of identity providers keyed by scheme. IsValid reports a check asynchronously,
 * and GetByScheme may yield null. Get returns a page plus the total for a scheme with optional
 * filters. Add, Update and Delete return plain tasks with no result object.
 */
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface ICydetraIdentityProvidersRepository
{
    Task<bool> IsValid();

    Task<CydetraIdentityProviderEntity?> GetByScheme(string scheme);

    Task<(int Total, IEnumerable<CydetraIdentityProviderEntity> Collection)> Get(Pagination pagination, string scheme, string? filters = null);

    Task Add(CydetraIdentityProviderEntity entity);

    Task Update(CydetraIdentityProviderEntity entity);

    Task Delete(string scheme);
}
