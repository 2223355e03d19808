/*
 * Bootstrap contract with an asynchronous Initialize; the holder must dispose it through
 * IDisposable.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

public interface IBootstrap : IDisposable
{
    Task Initialize();
}
