/*
 * Groups the identity-server repositories behind one disposable unit, so a single object hands out
 * every repository a caller needs. The caller disposes it when done. IUnitOfWorkFactory.Create
 * supplies these units, and IBaseUnitOfWork adds further members to each.
 */
using System;
using GalviZa.Manager.BusinessLogic.Interfaces.OpenIdProvider;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

using GalviZa.Manager.BusinessLogic.Repository;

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
    
    ICydetraIdentityProvidersRepository CydetraIdentityProvidersRepository { get; }
}

public interface IUnitOfWorkFactory
{
    IUnitOfWork Create();
}
