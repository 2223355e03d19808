/*
 * Drives the first wizard screen of the bootstrapper. The constructor looks at the launch action
 * and the bundle's related operation to choose install, uninstall, upgrade or blocked-downgrade
 * mode, and sets the flags and button texts the view binds to. When Next is pressed, NextCommand
 * reads those flags and pushes the next screen onto the parent stack navigation, or starts
 * planning an upgrade or uninstall directly. The install path continues only when three
 * registry-based prerequisite checks all pass. The Get* overrides tell the surrounding shell which
 * buttons to show and whether Next is enabled.
 */
using BootstrapperUI.Services;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System;
using Stylet;
using System.Collections.Generic;
using System.Linq;

namespace BootstrapperUI.ViewModel
{
    public class MainViewModel : InnerScreenBase
    {
        public event EventHandler InitialiseCompleted;

        /// <summary>
        /// Launch action passed to the constructor, fixed for the lifetime of the screen.
        /// </summary>
        private readonly LaunchAction RunMode;
        private bool _isAdminUIInstalled;
        private bool _isAdminUIUpgrade;
        private bool _isISInstalled;
        private bool _isAdminUIUninstall;
        private string _upgradeText;
        private string _headingText;
        private string _nextText;
        private Screen _currentScreen;
        private bool _typicalInstallation;
        private bool _advancedInstallation;
        private string _versionNumberFriendly;
        private bool _installIdentityServerCheck;
        private string _versionNumber;
        private bool _installEnabledIdentityServer;
        private bool _uninstallEnabledIdentityServer;
        private bool _installEnabledAdminUI;
        private bool _uninstallEnabledAdminUI;
        private bool _isThinking;

        public string NextText
        {
            get => _nextText;
            set => SetAndNotify(ref _nextText, value);
        }

        public string HeadingText
        {
            get => _headingText;
            set => SetAndNotify(ref _headingText, value);
        }

        public bool IsAdminUIUninstall
        {
            get => _isAdminUIUninstall;
            set => SetAndNotify(ref _isAdminUIUninstall, value);
        }

        /// <summary>
        /// The four enable flags below each write every assignment to the engine log at verbose
        /// level before raising change notification, so their changes can be traced in the bundle
        /// log.
        /// </summary>
        public bool InstallEnabledIdentityServer
        {
            get => _installEnabledIdentityServer;
            set
            {
                BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[InstallEnabledIS] setting InstallEnabledIS to {value}");
                SetAndNotify(ref _installEnabledIdentityServer, value);
            }
        }

        public bool UninstallEnabledIdentityServer
        {
            get => _uninstallEnabledIdentityServer;
            set
            {
                BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[UninstallEnabledIS] setting UninstallEnabled to {value}");
                SetAndNotify(ref _uninstallEnabledIdentityServer, value);
            }
        }

        public bool InstallEnabledAdminUI
        {
            get => _installEnabledAdminUI;
            set
            {
                BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[InstallEnabledAUI] setting InstallEnabled to {value}");
                SetAndNotify(ref _installEnabledAdminUI, value);
            }
        }

        public bool UninstallEnabledAdminUI
        {
            get => _uninstallEnabledAdminUI;
            set
            {
                BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[UninstallEnabledAUI] setting UninstallEnabled to {value}");
                SetAndNotify(ref _uninstallEnabledAdminUI, value);
            }
        }

        public bool IsThinking
        {
            get => _isThinking;
            set => SetAndNotify(ref _isThinking, value);
        }

        public bool InstallIdentityServerCheck
        {
            get => _installIdentityServerCheck;
            set => SetAndNotify(ref _installIdentityServerCheck, value);
        }

        public string UpgradeText
        {
            get => _upgradeText;
            set => SetAndNotify(ref _upgradeText, value);
        }

        public bool TypicalInstallation
        {
            get => _typicalInstallation;
            set => SetAndNotify(ref _typicalInstallation, value);
        }

        public bool AdvancedInstallation
        {
            get => _advancedInstallation;
            set => SetAndNotify(ref _advancedInstallation, value);
        }

        public Screen CurrentScreen
        {
            get => _currentScreen;
            set => SetAndNotify(ref _currentScreen, value);
        }

        public bool IsAdminUIInstalled
        {
            get => _isAdminUIInstalled;
            set => SetAndNotify(ref _isAdminUIInstalled, value);
        }

        public bool IsAdminUIUpgrade
        {
            get => _isAdminUIUpgrade;
            set => SetAndNotify(ref _isAdminUIUpgrade, value);
        }

        public bool IsISInstalled
        {
            get => _isISInstalled;
            set => SetAndNotify(ref _isISInstalled, value);
        }

        public string VersionNumber
        {
            get => _versionNumber;
            set
            {
                SetAndNotify(ref _versionNumber, value);
                // Setting the version also refreshes the friendly text with a prefix, e.g. "5.1"
                // becomes "Version: 5.1".
                VersionNumberFriendly = "Version: " + value;
            }
        }

        public string VersionNumberFriendly
        {
            get => _versionNumberFriendly;
            set => SetAndNotify(ref _versionNumberFriendly, value);
        }

        public MainViewModel(BootstrapperApplication bootstrapperApplication, BootstrapperUI.View.Bundle bundle, LaunchAction runMode) : base(bootstrapperApplication, bundle)
        {
            RunMode = runMode;

            // All mode flags and texts are assigned before InvokeNextCheck runs and before
            // InitialiseCompleted is raised, so both see the final mode.
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[MainInit]: Entering MainView with State -{bundle.RequestedOperation}");

            if (Bundle.BundledVersion != null)
            {
                // This assigns the friendly text directly and bypasses VersionNumber, so no
                // "Version: " prefix is added and VersionNumber stays unset.
                VersionNumberFriendly = Bundle.BundledVersion.ToString();
            }

            // Launch actions other than Install and Uninstall set no mode flag, which leaves
            // NextCommand with only its major-upgrade branch to act on.
            switch (runMode)
            {
                case LaunchAction.Uninstall:
                    IsAdminUIUninstall = true;
                    HeadingText = "Uninstall AdminUI";
                    NextText = "Uninstall";
                    break;

                case LaunchAction.Install:
                    switch (Bundle.RequestedOperation)
                    {
                        case RelatedOperation.None:
                        case RelatedOperation.Install:
                            // A plain Install request still becomes an uninstall screen when any
                            // package is already present or the installed bundle version equals
                            // the bundled one, so re-running the same bundle offers removal.
                            if (Bundle.Packages.Any(x => x.CurrentState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present) || Bundle.InstalledVersion == Bundle.BundledVersion)
                            {
                                IsAdminUIUninstall = true;
                                HeadingText = "Uninstall AdminUI";
                                NextText = "Uninstall";
                            }
                            else
                            {
                                IsAdminUIInstalled = true;
                                HeadingText = "Install AdminUI";
                                NextText = "Install";
                            }

                            break;

                        case RelatedOperation.MajorUpgrade:
                            IsAdminUIUpgrade = true;
                            IsAdminUIInstalled = false;
                            HeadingText = "Upgrade AdminUI";
                            UpgradeText = $"This will upgrade your AdminUI installation from {Bundle.InstalledVersion} to {Bundle.BundledVersion}";
                            NextText = "Upgrade";
                            break;

                        // Setting AdminUIDownGrade makes GetNextEnabled return false, so this
                        // screen only shows the message and cannot proceed.
                        case RelatedOperation.Downgrade:
                            IsAdminUIUpgrade = true;
                            AdminUIDownGrade = true;
                            HeadingText = "Downgrade AdminUI";
                            UpgradeText = $"Unable to downgrade AdminUI from {Bundle.BundledVersion} to {Bundle.InstalledVersion}";
                            NextText = "Install";
                            break;

                        case RelatedOperation.Remove:
                            // Remove also sets AdminUIDownGrade, so Next is disabled here just as
                            // for a downgrade, even though the install heading is shown.
                            AdminUIDownGrade = true;
                            IsAdminUIInstalled = true;
                            HeadingText = "Install AdminUI";
                            NextText = "Install";
                            break;
                    }

                    break;

                default:
                    break;
            }

            InvokeNextCheck();

            // Typical installation is preselected. AdvancedInstallation starts false and is copied
            // to the bundle only when Next is pressed.
            TypicalInstallation = true;
            InitialiseCompleted?.Invoke(this, null);
        }

        public bool AdminUIDownGrade { get; set; }

        /// <summary>
        /// The bundle's MajorUpgrade operation is tested before the mode flags, so an upgrade is
        /// routed the same way whatever flags the constructor set.
        /// </summary>
        public override void NextCommand()
        {
           
            // Copied first so that the following screens and plans see the user's choice.
            Bundle.AdvancedInstall = AdvancedInstallation;
            // If the parent is not a stack navigation, stack is null and every ActivateItem below
            // is skipped, but the planning calls still run.
            var stack = this.Parent as Conductor<IScreen>.StackNavigation;

            if (Bundle.RequestedOperation == RelatedOperation.MajorUpgrade)
            {
                // The sample package's own requested operation decides the route. If it is also a
                // major upgrade, a separate check screen comes first; otherwise upgrade planning
                // starts at once.
                if (Bundle.Packages.SingleOrDefault(x => x.Id == "IdentityServer_Sample_Installer")
                        .RequestedOperation == RelatedOperation.MajorUpgrade)
                    stack?.ActivateItem(new UpgradeSampleCheckViewModel(BootstrapperApplication, Bundle));
                else
                {
                    // The busy screen is pushed before PlanUpgrade is called. Its last argument is
                    // true here and false in the uninstall branch.
                    stack?.ActivateItem(new BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, true));
                    Bundle.PlanUpgrade(BootstrapperApplication);
                    return;
                }
            }
            else if (IsAdminUIInstalled)
            {
                // On failure each check runs again so its own result can go to the prerequisites
                // screen, which means the registry is read twice.
                if (!CheckPrerequ())
                {
                    stack?.ActivateItem(new RequiredPrerequisitesViewModel(BootstrapperApplication, Bundle, CheckPrerequisitesIIS(), CheckPrerequisitesNetCore(), CheckPrerequisitesNetFramework()));
                    return;
                }
                stack?.ActivateItem(new IdentityServerViewModel(BootstrapperApplication, Bundle));
            }
            else if (IsAdminUIUninstall)
            {
                stack?.ActivateItem(new BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, false));
                Bundle.PlanUninstall(BootstrapperApplication);
            }
          
        }

        private bool CheckSampleSettings()
        {
            // True only when all three engine string variables exist; their values are not
            // examined.
            var dir = BootstrapperApplication.Engine.StringVariables.Contains(("InstallDirIS")); ;
            var host = BootstrapperApplication.Engine.StringVariables.Contains("ISHostName");
            var port = BootstrapperApplication.Engine.StringVariables.Contains("ISPort");

            return host && port&&dir;
        }

        public bool CheckPrerequ()
        {
            // Evaluation short-circuits in IIS, .NET Core, .NET Framework order, so a failing
            // check stops the later ones from running or logging.
            return CheckPrerequisitesIIS() && CheckPrerequisitesNetCore() && CheckPrerequisitesNetFramework();
        }

        public bool CheckPrerequisitesIIS()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[CheckPrerequisitesIIS] Entered");

            var iiskey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            // A missing InetStp key is treated as IIS not being installed.
            if (iiskey == null)
            {
                return false;
            }

            // VersionString is split on spaces and its second word is parsed. For example,
            // "Version 10.0" gives 10.0, which meets the 7.0.0 minimum because its major part is
            // higher.
            var iisVersionValue = iiskey.GetValue("VersionString").ToString();
            var iisVersion = iisVersionValue.Split(' ');
            var version = new Version();
            if (!System.Version.TryParse(iisVersion[1], out version))
            {
                return false;
            }

            return version >= new Version("7.0.0");
        }

        public bool CheckPrerequisitesNetCore()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[CheckPrerequisitesNetCore] Entered");

            var installedVersions = new List<string>();

            RegistryKey netcorekey7 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Updates\.NET Core");
            // Each subkey name under this key counts as one installed runtime entry, and a missing
            // key means none was found.
            if (netcorekey7 == null)
            {
                return false;
            }

            installedVersions.AddRange(netcorekey7.GetSubKeyNames().Where(keyname => keyname != null));

            var installedVersionsList = new List<System.Version>();

            // The loop starts from 1.0.0 and keeps the highest parsed version, so with no parsable
            // names the result stays 1.0.0 and the check fails.
            var maxVersion = new Version("1.0.0");
            foreach (var v in installedVersions)
            {
                // For example, a name whose fourth space-separated word is "2.1.5" gives 2.1.5,
                // which meets the 2.1.0 minimum below.
                var parts = v.Split(' ');
                System.Version version = new System.Version();

                // A name whose fourth word does not parse is skipped, and a name with fewer than
                // four words throws.
                if (!System.Version.TryParse(parts[3], out version))
                {
                    continue;
                }

                if (version > maxVersion)
                {
                    maxVersion = version;
                }
            }

            return maxVersion >= new Version("2.1.0");
        }

        public bool CheckPrerequisitesNetFramework()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[CheckPrerequisitesNetFramework] Entered");

            var netframeworkkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\NET Framework Setup\NDP\v4\Full");

            if (netframeworkkey == null)
            {
                return false;
            }
            // The v4 Full Version string is compared with 4.7.0. For example, "4.7.03062" parses
            // as 4.7.3062 and passes, while "4.6.01590" fails.
            var version = new Version(netframeworkkey.GetValue("Version").ToString());

            return version >= new Version("4.7.0");
        }

        public void ViewHelp()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[IdentityServerSettings] - Opening Help");
            // Opens the online help page with the system's default handler for web addresses.
            System.Diagnostics.Process.Start("https://adminui-docs.example/documentation/adminui/Installation/Installer_Walkthrough/");
        }

        /// <summary>
        /// Together these overrides configure the shared buttons: Cancel is shown, Back is hidden,
        /// and Next shows the mode text.
        /// </summary>
        public override bool GetHasCancel()
        {
            return true;
        }

        public override bool GetHasBack()
        {
            return false;
        }

        public override string GetNextButtonText()
        {
            return NextText;
        }

        public override bool GetNextEnabled()
        {
            // Next is disabled exactly when AdminUIDownGrade is set, which the constructor does
            // for the Downgrade and Remove operations.
            return !AdminUIDownGrade;
        }

        public override void Dispose()
        {
            // Disposing this screen asks the parent stack to close; it releases no resources of
            // its own.
            var stack = this.Parent as Conductor<IScreen>.StackNavigation;
            stack?.RequestClose();
        }

        internal static bool OperatingSystemSupportsUAC
        {
            // UAC is only available on Windows Vista and above.
            get { return Environment.OSVersion.Version.Major >= 6; }
        }

        private static bool UserIsRunningAsAdmin
        {
            // Create a security principal based on the current Windows user.
            get
            {
                // IsInRole checks the current process token, so under UAC an administrator's
                // unelevated process gets false.
                System.Security.Principal.WindowsPrincipal currentPrincipal =
                    new System.Security.Principal.WindowsPrincipal(
                        System.Security.Principal.WindowsIdentity.GetCurrent());

                //  Check if the current user posses the administrator user role.
                return currentPrincipal.IsInRole(
                    System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }
    }
}
