namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

/// <summary>
/// The identity server's stores as the licence checks read them (the number of clients).
/// </summary>
public interface IIdentityServerUnitOfWork : IDisposable
{
    IClientRepository ClientRepository { get; }
}
