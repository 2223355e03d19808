/*
 * Exposes an IOpenIdConnectBootstrap through a property named Create rather than a method.
 */
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

namespace GalviZa.Manager.Api.Hosting;

public interface IOpenIdConnectBootstrapFactory
{
    IOpenIdConnectBootstrap Create { get; }
}
