/*
 * Groups the repositories for identity resources, keys, clients, API resources, relying parties,
 * grants, service providers and identity providers behind one disposable object. Changes made
 * through several of them are saved together by Commit, whose IdentityResult reports success or
 * errors.
 */
using System;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer
{
    /// <summary>
    /// Extends IDisposable, so whoever obtains an instance owns it and must dispose it, for example
    /// with a using block.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        IIdentityResourceRepository IdentityResourceRepository { get; }
        ISerializedKeyRepository SerializedKeyRepository { get; }
        IClientRepository ClientRepository { get; }
        IApiResourceRepository ApiResourceRepository { get; }
        IRelyingPartyRepository RelyingPartyRepository { get; }
        IPersistedGrantRepository PersistedGrantRepository { get; }
        IServiceProviderRepository ServiceProviderRepository { get; }
        IIdentityProvidersRepository IdentityProvidersRepository { get; }
        ICydetraIdentityProvidersRepository CydetraIdentityProvidersRepository { get; }
        Task<IdentityResult> Commit();
    }
}
