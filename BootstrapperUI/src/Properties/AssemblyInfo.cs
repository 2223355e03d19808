using BootstrapperUI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn loads this assembly (BootstrapperCore.config names it) and runs the bootstrapper application named here.
[assembly: BootstrapperApplication(typeof(AdminUIBootstrapper))]
