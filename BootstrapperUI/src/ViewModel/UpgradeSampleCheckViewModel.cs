using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Shown on a major upgrade when the sample IdentityServer can be upgraded too: asks whether to
    /// upgrade it (Bundle.IdentityServerInstall, which PlanUpgrade reads), then plans the upgrade and shows
    /// the busy screen while it is applied.
    /// </summary>
    public class UpgradeSampleCheckViewModel : InnerScreenBase
    {
        private bool _upgradeIdentityServerCheck = true;

        public bool UpgradeIdentityServerCheck
        {
            get => _upgradeIdentityServerCheck;
            set => SetAndNotify(ref _upgradeIdentityServerCheck, value);
        }

        public UpgradeSampleCheckViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle)
            : base(bootstrapperApplication, bundle)
        {
        }

        public override void NextCommand()
        {
            Bundle.IdentityServerInstall = UpgradeIdentityServerCheck;
            parent?.ActivateItem(new BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, true));
            Bundle.PlanUpgrade(BootstrapperApplication);
        }

        public override string GetNextButtonText() => "Upgrade";
    }
}
