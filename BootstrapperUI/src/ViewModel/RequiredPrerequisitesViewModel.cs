using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Shown instead of the install when a prerequisite is missing: which of IIS 7, .NET Core 2.1 and
    /// .NET Framework 4.7 (or later) were found. There is no Next; Back returns to the start screen.
    /// </summary>
    public class RequiredPrerequisitesViewModel : InnerScreenBase
    {
        public bool IISInstalled { get; }

        public bool NetCoreInstalled { get; }

        public bool NetFrameworkInstalled { get; }

        public RequiredPrerequisitesViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle, bool iisInstalled, bool netCoreInstalled, bool netFrameworkInstalled)
            : base(bootstrapperApplication, bundle)
        {
            IISInstalled = iisInstalled;
            NetCoreInstalled = netCoreInstalled;
            NetFrameworkInstalled = netFrameworkInstalled;
        }

        public override bool GetHasNext() => false;

        public override string GetHeaderNotificationText() => "Missing prerequisites";
    }
}
