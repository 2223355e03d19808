/*
 * Contract for one asynchronous initialization step of the admin UI bootstrap.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

public interface IAdminUiBootstrap
{
    Task Initialize();
}
