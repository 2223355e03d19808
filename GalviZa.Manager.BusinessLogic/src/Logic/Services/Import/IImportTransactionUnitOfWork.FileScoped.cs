/*
 * Groups the client, API resource, identity resource, relying party and service provider
 * repositories under one disposable unit that exposes a Commit method.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public interface IImportTransactionUnitOfWork : IDisposable
{
    IClientRepository ClientRepository { get; }
    IApiResourceRepository ApiResourceRepository { get; }
    IIdentityResourceRepository IdentityResourceRepository { get; }
    IRelyingPartyRepository RelyingPartyRepository { get; }
    IServiceProviderRepository ServiceProviderRepository { get; }
    void Commit();
}
