/*
 * A bootstrapper wizard screen where the user picks the IdentityServer install folder, starting
 * from a default path under Program Files. The user can type the path or choose it in a
 * folder-browser dialog, and either way it goes through the same notifying property. When Next is
 * pressed, the path is validated and written to the engine string variable "InstallDirIS". Only
 * then does the screen hand over to the IdentityServer settings screen.
 */
namespace BootstrapperUI.ViewModel
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Forms;
    using BootstrapperUI.View;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Defines the <see cref="InstallLocIdentityServerViewModel" />
    /// </summary>
    public class InstallLocIdentityServerViewModel : InnerScreenBase
    {
        #region Fields

        private string _installLocationIS;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallLocIdentityServerViewModel" /> class.
        /// </summary>
        /// <param name="bootstrapper">The bootstrapper<see cref="BootstrapperApplication" />.</param>
        /// <param name="bundle">The bundle<see cref="Bundle" />.</param>
        public InstallLocIdentityServerViewModel(BootstrapperApplication bootstrapper, Bundle bundle)
            : base(bootstrapper, bundle)
        {
            // Going through the property rather than the field logs the change and raises the
            // change notification.
            this.InstallLocationIS = @"C:\Program Files\IdentityServer\";
        }
        #endregion

        #region PublicProperties

        /// <summary>
        /// Gets or sets the InstallLocationIS.
        /// </summary>
        public string InstallLocationIS
        {
            get => _installLocationIS;
            set 
            { 
                // This reads the property before SetAndNotify runs, so it logs the value being
                // replaced, not the incoming one.
                BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "[InstallLocIS] Setting Install Loc - " + InstallLocationIS);
                SetAndNotify(ref _installLocationIS, value); 
                BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "[InstallLocIS] Set Install Loc Successfully");
            }
        }

        #endregion

        #region PrivateMethods
        /// <summary>
        /// Validates the InstallLocation selected by the user
        /// </summary>
        /// <returns><see cref="bool"/></returns>
        private bool ValidateInstallLocation()
        {
            try
            {
                string installDir = string.Empty;

                // A relative entry such as "Apps" is resolved against the process's current
                // directory, so it passes as a rooted path. Null, empty or malformed input makes
                // GetFullPath throw, which the catch below turns into false.
                installDir = Path.GetFullPath(this.InstallLocationIS);

                if (!string.IsNullOrWhiteSpace(installDir))
                {
                    return Path.IsPathRooted(installDir);
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
        #endregion

        #region ViewModelMethods
        /// <summary>
        /// The OnViewLoaded.
        /// </summary>
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // Loading this screen sets the shared bundle progress to a fixed 50 percent.
            this.Bundle.ProgressPercentage = 50;
        }

        #endregion

        #region PublicMethods

        public void FolderPickerCommand()
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // If the user cancels, the current location is left as it was.
                DialogResult result = folderBrowserDialog.ShowDialog();

                BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "[InstallLocIS] Dialog Result - "+ result.ToString());
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.InstallLocationIS = folderBrowserDialog.SelectedPath;
                    BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "[InstallLocIS] DialogPath - " + InstallLocationIS);
                }
            }
        }

        /// <summary>
        /// The NextCommand.
        /// </summary>
        public override void NextCommand()
        {
            // An invalid path stops here without any message, so the user stays on this screen.
            if (!this.ValidateInstallLocation())
            {
                return;
            }

            BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "[InstallLocIS] InstallLocation Validated - " + InstallLocationIS);
            // The path is stored before the next screen is activated, so later steps can read it.
            // If there is no parent, the variable is still set but no navigation happens.
            BootstrapperApplication.Engine.StringVariables["InstallDirIS"] = this.InstallLocationIS;
            BootstrapperApplication.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "[InstallLocIS] Next");
            this.parent?.ActivateItem(new IdentityServerSettingsViewModel(this.BootstrapperApplication, this.Bundle));
        }

        public override string GetHeaderNotificationText()
        {
            // This is the fixed header text for this screen.
            return "Installing IdentityServer Sample";
        }
        #endregion
    }
}
