/*
 * Asks whether to install IdentityServer, with the box ticked by default and the progress bar set
 * to 32 on construction. Next stores the choice in Bundle.IdentityServerInstall and opens the
 * install-location screen when ticked, or the settings screen when not.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stylet;
using View = BootstrapperUI.View;

namespace BootstrapperUI.ViewModel
{
    public class IdentityServerViewModel : InnerScreenBase
    {
        private bool _installIdentityServerCheck = true;

        public bool InstallIdentityServerCheck
        {
            get => _installIdentityServerCheck;
            set => SetAndNotify(ref _installIdentityServerCheck, value);
        }

        
        public IdentityServerViewModel(
            BootstrapperApplication bootstrapperApplication,
            View.Bundle bundle
            ) : base(bootstrapperApplication, bundle)
        {
            Bundle.ProgressPercentage = 32;
        }

        public void ClickCheckBox()
        {
            // Inverts the current choice; the setter raises the change notification so the bound
            // view updates.
            InstallIdentityServerCheck = !InstallIdentityServerCheck;
        }
        
        public override void NextCommand()
        {
            Bundle.IdentityServerInstall = InstallIdentityServerCheck;

            var conductor = Parent as Conductor<IScreen>.StackNavigation;

            if (InstallIdentityServerCheck)
            {
                conductor?.ActivateItem(new InstallLocIdentityServerViewModel(BootstrapperApplication, Bundle));
            }
            else
            {
                conductor?.ActivateItem(new IdentityServerSettingsViewModel(BootstrapperApplication, Bundle));
            }
        }
    }
}
