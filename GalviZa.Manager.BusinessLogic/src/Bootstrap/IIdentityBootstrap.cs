/*
 * Exposes a replaceable GetConfig delegate that yields a BootstrapConfiguration, beside an
 * asynchronous Initialize step.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;

namespace GalviZa.Manager.BusinessLogic.Bootstrap;

public interface IIdentityBootstrap
{
    Func<BootstrapConfiguration> GetConfig { get; set; }
    Task Initialize();
}
