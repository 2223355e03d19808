using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

namespace GalviZa.Manager.Hosting;

/// <summary>
/// This interface provides an abstraction that allows the IBootstrap-derived instance to be constructed after DbContext has been
/// setup.
/// </summary>
public interface IAdminUIBootstrapFactory
{
    /// <summary>
    /// A property, not a method; whether each read builds a new instance depends on the
    /// implementation.
    /// </summary>
    IAdminUiBootstrap Create { get; }
}
