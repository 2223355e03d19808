/*
 * Bundles the repositories an import writes to behind one disposable object. Its Commit is
 * synchronous and returns nothing, unlike IUnitOfWork's Commit, which is awaited and returns an
 * IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IImportTransactionUnitOfWork : IDisposable
    {
        IClientRepository ClientRepository { get; }
        IApiResourceRepository ApiResourceRepository { get; }
        IIdentityResourceRepository IdentityResourceRepository { get; }
        IRelyingPartyRepository RelyingPartyRepository { get; }
        IServiceProviderRepository ServiceProviderRepository { get; }
        void Commit();
    }
}
