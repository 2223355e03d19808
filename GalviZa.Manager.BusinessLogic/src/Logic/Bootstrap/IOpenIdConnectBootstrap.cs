/*
 * Contract for asynchronous OpenID Connect bootstrap initialization, which yields only task
 * completion.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

public interface IOpenIdConnectBootstrap
{
    Task Initialize();
}
