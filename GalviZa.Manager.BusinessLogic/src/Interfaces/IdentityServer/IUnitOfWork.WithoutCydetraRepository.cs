/*
 * Groups one repository for each store area behind a single disposable unit that extends
 * IBaseUnitOfWork. It covers identity resources, keys, clients, API resources, scopes, relying
 * parties, grants, service providers and identity providers. Units come from
 * IUnitOfWorkFactory.Create.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.OpenIdProvider;
using GalviZa.Manager.BusinessLogic.Interfaces.Repositories;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Repository;
using System;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IUnitOfWork : IBaseUnitOfWork, IDisposable
{
    IIdentityResourceRepository IdentityResourceRepository { get; }
    ISerializedKeyRepository SerializedKeyRepository { get; }
    IClientRepository ClientRepository { get; }
    IApiResourceRepository ApiResourceRepository { get; }
    IScopesRepository ScopesRepository { get; }
    IRelyingPartyRepository RelyingPartyRepository { get; }
    IPersistedGrantRepository PersistedGrantRepository { get; }
    IServiceProviderRepository ServiceProviderRepository { get; }
    IIdentityProvidersRepository IdentityProvidersRepository { get; }
}
