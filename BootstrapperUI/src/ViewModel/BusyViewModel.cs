using BootstrapperUI.Model;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Shown while the engine plans and applies: the package being applied and the progress of it and of
    /// the whole apply, from the bundle's ProgressTracker. It has no buttons; the shell moves on when the
    /// apply completes.
    /// </summary>
    public class BusyViewModel : InnerScreenBase
    {
        private string _headingText;

        public string HeadingText
        {
            get => _headingText;
            set => SetAndNotify(ref _headingText, value);
        }

        /// <param name="installing">True for an install or upgrade, false for an uninstall or modify.</param>
        public BusyViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle, ProgressTracker progressTracker, bool installing)
            : base(bootstrapperApplication, bundle)
        {
            ProgressTracker = progressTracker;
            HeadingText = installing ? "Installing AdminUI" : "Removing AdminUI";
        }

        public override bool GetHasNext() => false;

        public override bool GetHasBack() => false;

        public override bool GetHasCancel() => false;
    }
}
