using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Shown when the installed AdminUI is older than 2.3, which this installer does not upgrade: only
    /// Cancel, which quits.
    /// </summary>
    public class NotSupportedViewModel : InnerScreenBase
    {
        public string Message { get; }

        public NotSupportedViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle)
            : base(bootstrapperApplication, bundle)
        {
            Message = $"AdminUI {Bundle.InstalledVersion} is installed. This installer does not upgrade versions before 2.3.";
        }

        public override bool GetHasNext() => false;

        public override bool GetHasBack() => false;
    }
}
