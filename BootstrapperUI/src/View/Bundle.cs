/*
 * Tracks the three expected packages of the bundle and turns the user's choices into WiX Burn plan
 * requests. Each Plan method sets RequestedState on the packages it handles and then calls
 * Engine.Plan with Install, Uninstall or Modify, so the states are in place before planning
 * starts. PlanUpgrade first runs an extracted helper executable to remove each older install
 * flagged by an engine string variable. It stops without planning if a removal fails, and
 * otherwise copies settings from the installed Api and Ui Web.Config files into engine variables.
 * Progress is held in ProgressPercentage, whose setter raises PercentageUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using BootstrapperUI.Model;

namespace BootstrapperUI.View
{
    public class Bundle
    {

        // Define a name constants to help us find the packages and features we expect to find.
        public const string ExpectedAdminUIPackageName = "AdminUI_Installer";

        public const string ExpectedIdentityServerPackageName = "IdentityServer_Sample_Installer";

        public const string ExpectedDatabasePackageName = "API_Database";

        /// <summary>
        /// Created by the constructor and exposed to other code; nothing in this class updates it.
        /// </summary>
        public BootstrapperUI.Model.ProgressTracker ProgressTracker;

        /// <summary>
        /// Each of these three properties searches Packages by Id on every access, returning null
        /// when no package has that Id; SingleOrDefault throws if two share it. The Plan methods
        /// dereference them directly, so Packages must already hold each expected Id before any of
        /// them is called.
        /// </summary>
        public BundlePackage SampleIdentityServerPackage => Packages.SingleOrDefault(x => x.Id == ExpectedIdentityServerPackageName);

        public BundlePackage AdminUIPackage => Packages.SingleOrDefault(x => x.Id == ExpectedAdminUIPackageName);

        public BundlePackage DataBasePackage => Packages.SingleOrDefault(x => x.Id == ExpectedDatabasePackageName);


        public string ProductCode { get; set; }

        public Version InstalledVersion { get; set; }

        public Version BundledVersion { get; set; }

        public RelatedOperation RequestedOperation { get; set; }

        public RelationType RelationType { get; set; }

        public List<BundlePackage> Packages { get; set; }


        /// <summary>
        /// Backing field for ProgressPercentage, starting at 0.
        /// </summary>
        int _progressPercentage = 0;

        /// <summary>
        /// Set by CheckLegacy after the first failed removal. Once true, later CheckLegacy calls do
        /// nothing and PlanUpgrade returns before planning; it is never reset for the life of this
        /// Bundle.
        /// </summary>
        bool _legacyRemovalFailed = false;


        /// <summary>
        /// Starts with an empty package list and a new ProgressTracker.
        /// </summary>
        public Bundle()
        {
            Packages = new List<BundlePackage>();
            ProgressTracker = new BootstrapperUI.Model.ProgressTracker();
        }



        /// <summary>
        /// Raised by the ProgressPercentage setter with this Bundle as sender and null event args.
        /// </summary>
        public event EventHandler PercentageUpdate;

        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            // Every assignment raises PercentageUpdate, even when the value is unchanged, and the
            // value is stored as given with no clamping.
            set
            {
                _progressPercentage = value;
                PercentageUpdate(this, null);
            }

        }

        /// <summary>
        /// Within this class only IdentityServerInstall is read, by PlanInstall and PlanUpgrade;
        /// the other mode flags are only stored here.
        /// </summary>
        public bool AdvancedInstall { get; set; }

        public bool IdentityServerInstall { get; set; }

        public bool UninstallMode { get; set; }

        public bool UpgradeMode { get; set; }

        public bool ModifyMode { get; set; }

        /// <summary>
        /// AdminUI and the database are always requested Present. The sample IdentityServer package
        /// is requested Present when IdentityServerInstall is set and None otherwise, and then the
        /// engine plans an Install.
        /// </summary>
        public void PlanInstall(BootstrapperApplication bootstrapperApplication)
        {

            bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Install called");

            AdminUIPackage.RequestedState = RequestState.Present;
            DataBasePackage.RequestedState = RequestState.Present;

            if (IdentityServerInstall)
            {
                bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Install : Installing Sample IdentityServer");
                SampleIdentityServerPackage.RequestedState = RequestState.Present;

            }
            else
            {
                bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Install : NOT Installing Sample IdentityServer");
                SampleIdentityServerPackage.RequestedState = RequestState.None;

            }


            // Planning starts only after all three RequestedState values have been assigned.
            bootstrapperApplication.Engine.Plan(LaunchAction.Install);

        }

        /// <summary>
        /// All three packages are requested Absent before the engine plans an Uninstall. The log
        /// lines record the current and requested state of AdminUI and the sample just before
        /// planning.
        /// </summary>
        public void PlanUninstall(BootstrapperApplication bootstrapperApplication)
        {
            bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Uninstall Called");

            SampleIdentityServerPackage.RequestedState = RequestState.Absent;
            AdminUIPackage.RequestedState = RequestState.Absent;
            DataBasePackage.RequestedState = RequestState.Absent;

            bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Uninstall : beginning plan with these package States");
            bootstrapperApplication.Engine.Log(LogLevel.Verbose, string.Format("[Bundle] : Plan Uninstall : AdminUI \n Current Sate:{0} \n Current Version: {1} \n Bundle Version {2} \n Requested state: {3}\n RequestedOperation: {4}",
                AdminUIPackage.CurrentState,
                AdminUIPackage.CurrentVersion,
                AdminUIPackage.BundleVersion,
                AdminUIPackage.RequestedState,
                AdminUIPackage.RequestedOperation
                ));
            bootstrapperApplication.Engine.Log(LogLevel.Verbose, string.Format("[Bundle] : Plan Uninstall : Sample \n Current Sate:{0} \n Current Version: {1} \n Bundle Version {2} \n Requested state: {3}\n RequestedOperation: {4}",
                          SampleIdentityServerPackage.CurrentState,
                          SampleIdentityServerPackage.CurrentVersion,
                          SampleIdentityServerPackage.BundleVersion,
                          SampleIdentityServerPackage.RequestedState,
                          SampleIdentityServerPackage.RequestedOperation
                ));

            bootstrapperApplication.Engine.Plan(LaunchAction.Uninstall);
        }

        private void CheckLegacy(string VersionName, BootstrapperApplication bootstrapperApplication)
        {
            if (!_legacyRemovalFailed && bootstrapperApplication.Engine.StringVariables.Contains(VersionName) && bootstrapperApplication.Engine.StringVariables[VersionName] != "0")
            {
                var version = new Version(bootstrapperApplication.Engine.StringVariables[VersionName]);

                var result = RemoveOldInstall(bootstrapperApplication, String.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build));
                // Is24Upgrade is set to 1 whenever a removal was attempted, before its result is
                // checked.
                bootstrapperApplication.Engine.NumericVariables["Is24Upgrade"] = 1;

                // Any non-zero exit code, including the 1 that RemoveOldInstall returns on an
                // exception, marks the failure, shows a message and asks the engine to quit with
                // exit code 1603.
                if (result != 0)
                {
                    _legacyRemovalFailed = true;
                    MessageBox.Show("Something went wrong, please retry");
                    bootstrapperApplication.Engine.Quit(1603);
                    return;
                }
                else
                {

                    bootstrapperApplication.Engine.Log(LogLevel.Verbose, string.Format("[Bundle] : Successfully removed {0}", version));
                }
            }
        }

        /// <summary>
        /// Removes flagged older installs, reuses the installed configuration and requests AdminUI,
        /// the database and, when chosen, the sample IdentityServer; the upgrade itself is planned
        /// as an Install.
        /// </summary>
        public void PlanUpgrade(BootstrapperApplication bootstrapperApplication)
        {

            bootstrapperApplication.Engine.Log(
                LogLevel.Verbose,
                "[Bundle] : Plan Upgrade Called");

            // The variables are checked in this order; after the first failure the remaining calls
            // return at once because _legacyRemovalFailed is set.
            CheckLegacy("AdminUI240Installed", bootstrapperApplication);
            CheckLegacy("AdminUI234Installed", bootstrapperApplication);
            CheckLegacy("AdminUI233Installed", bootstrapperApplication);
            CheckLegacy("AdminUI232Installed", bootstrapperApplication);
            CheckLegacy("AdminUI231Installed", bootstrapperApplication);
            CheckLegacy("AdminUI230Installed", bootstrapperApplication);

            // After a failed removal the engine has already been asked to quit, so no plan is
            // made.
            if (_legacyRemovalFailed)
            {
                return;
            }


            // InstallDirAUI must name the folder that holds the Api and Ui subfolders whose
            // Web.Config files are read below.
            var installLocation = bootstrapperApplication.Engine.StringVariables["InstallDirAUI"];

            // Each setting is copied from the installed Api config into an engine variable, so the
            // upgrade starts from the existing values, and a value that can't be read becomes an
            // empty string. Config and variable names differ in places: the LicenseKey entry fills
            // LicenceKey.
            bootstrapperApplication.Engine.StringVariables["DatabaseProviderSelection"] = GetValueFromAPIConfig("DbProvider", bootstrapperApplication, installLocation);
            bootstrapperApplication.Engine.StringVariables["AuthorityUrl"] = GetValueFromAPIConfig("AuthorityUrl", bootstrapperApplication, installLocation);
            bootstrapperApplication.Engine.StringVariables["LicenceKey"] = GetValueFromAPIConfig("LicenseKey", bootstrapperApplication, installLocation);
            bootstrapperApplication.Engine.StringVariables["ISIdentityConnectionString"] = GetValueFromAPIConfig("IdentityConnectionString", bootstrapperApplication, installLocation);
            bootstrapperApplication.Engine.StringVariables["ISIdentityServerConnectionString"] = GetValueFromAPIConfig("IdentityServerConnectionString", bootstrapperApplication, installLocation);

            Uri uiUrl;
            Uri apiUrl;

            if (Uri.TryCreate(GetValueFromUIConfig("UiUrl", bootstrapperApplication, installLocation), UriKind.Absolute, out uiUrl))
                bootstrapperApplication.Engine.StringVariables["UiPort"] = uiUrl.Port.ToString();
            if (Uri.TryCreate(GetValueFromUIConfig("ApiUrl", bootstrapperApplication, installLocation), UriKind.Absolute, out apiUrl))
                bootstrapperApplication.Engine.StringVariables["ApiPort"] = apiUrl.Port.ToString();


            // The sample's RequestedState is set only for a major upgrade chosen by the user, or
            // for an installed copy with no related operation; in every other case it is left as
            // it was.
            if (SampleIdentityServerPackage.RequestedOperation == RelatedOperation.MajorUpgrade)
            {


                // user checkbox value to update Identity Server
                if (IdentityServerInstall)
                {
                    bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Upgrade : Upgrading Sample IdentityServer");
                    SampleIdentityServerPackage.RequestedState = RequestState.Present;

                    Uri dbConnection;

                    if (Uri.TryCreate(bootstrapperApplication.Engine.StringVariables["AuthorityUrl"], UriKind.Absolute, out dbConnection))
                    {
                        bootstrapperApplication.Engine.StringVariables["ISPort"] = dbConnection.Port.ToString();
                        bootstrapperApplication.Engine.StringVariables["ISHostName"] = dbConnection.Host;
                    }


                }
                else
                {

                    bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Upgrade : Not Upgrading Sample IdentityServer");

                }

            }
            else if (SampleIdentityServerPackage.RequestedOperation == RelatedOperation.None && SampleIdentityServerPackage.CurrentState == PackageState.Present)
            {

                // keep the package as is.
                SampleIdentityServerPackage.RequestedState = RequestState.Present;

            }

            // AdminUI and the database are always requested Present for an upgrade.
            AdminUIPackage.RequestedState = RequestState.Present;
            DataBasePackage.RequestedState = RequestState.Present;

            bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Upgrade : beginning plan with these package States");
            bootstrapperApplication.Engine.Log(LogLevel.Verbose, string.Format("[Bundle] : Plan Upgrade : AdminUI \n Current Sate:{0} \n Current Version: {1} \n Bundle Version {2} \n Requested state: {3}\n RequestedOperation: {4}",
                AdminUIPackage.CurrentState,
                AdminUIPackage.CurrentVersion,
                AdminUIPackage.BundleVersion,
                AdminUIPackage.RequestedState,
                AdminUIPackage.RequestedOperation
                ));
            bootstrapperApplication.Engine.Log(LogLevel.Verbose, string.Format("[Bundle] : Plan Upgrade : Sample \n Current Sate:{0} \n Current Version: {1} \n Bundle Version {2} \n Requested state: {3}\n RequestedOperation: {4}",
                          SampleIdentityServerPackage.CurrentState,
                          SampleIdentityServerPackage.CurrentVersion,
                          SampleIdentityServerPackage.BundleVersion,
                          SampleIdentityServerPackage.RequestedState,
                          SampleIdentityServerPackage.RequestedOperation
                ));


            bootstrapperApplication.Engine.Plan(LaunchAction.Install);

        }

        /// <summary>
        /// Writes each embedded file to the temp folder, runs 24Upgrade.exe hidden with the version
        /// string as its only argument, waits for it and returns its exit code. An exception while
        /// writing or starting the file is logged and turned into 1, which CheckLegacy treats as a
        /// failure.
        /// </summary>
        int RemoveOldInstall(BootstrapperApplication bootstrapperApplication, string version)
        {

            bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[" + version + " Remove] start: Attempting to extract files");

            try
            {
                //extract files
                Dictionary<string, Func<byte[]>> files = new Dictionary<string, Func<byte[]>>();
                files.Add("24Upgrade.exe", Resources.Get24Exe);

                foreach (var f in files)
                {
                    var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), f.Key);
                    // An old copy is deleted first because FileMode.CreateNew throws when the file
                    // already exists.
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }

                    using (var s = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, FileAccess.Write))
                    {
                        // The resource bytes are fetched only when their file is written.
                        var fileBytes = f.Value();
                        bootstrapperApplication.Engine.Log(LogLevel.Verbose, "Extracting file: " + f.Key);
                        s.Write(fileBytes, 0, fileBytes.Length);
                    }
                }

                // This is the same path the loop wrote the executable to.
                var oldInstaller = Path.Combine(System.IO.Path.GetTempPath(), "24Upgrade.exe");


                var removerProcess = new System.Diagnostics.Process
                {
                    StartInfo =
                  {
                     FileName = oldInstaller,
                     WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                     Arguments = version
                  }
                };

                removerProcess.Start();
                // This blocks until the helper exits, so ExitCode can be read and removals run one
                // after another.
                removerProcess.WaitForExit();

                return removerProcess.ExitCode;

            }
            catch (Exception ex)
            {
                bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[2.4 Remove] failed with exception " + ex.Message);
                return 1;
            }


        }

        /// <summary>
        /// Reads configLocation\Api\Web.Config and returns the value attribute of the
        /// environmentVariable under configuration/system.webServer/aspNetCore/environmentVariables
        /// whose name equals attributeName. A missing file, no matching entry, two matching entries
        /// or an entry without a name attribute raise an exception, which is logged and gives an
        /// empty string. If an enclosing element is absent, the null-conditional chain returns
        /// null.
        /// </summary>
        string GetValueFromAPIConfig(string attributeName, BootstrapperApplication bootstrapperApplication, string configLocation)
        {
            try
            {
                var config = XDocument.Load(configLocation + @"\Api\Web.Config");

                return config?.Element("configuration")?.Element("system.webServer")?.Element("aspNetCore")?.Element("environmentVariables")?.Elements("environmentVariable")
                    .SingleOrDefault(x => x.Attribute("name").Value == attributeName).Attribute("value").Value;
            }
            catch (Exception exception)
            {
                bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Upgrade : GetValueFromAPIConfig(" + attributeName + ") Failed with: " + exception.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as GetValueFromAPIConfig but in the Ui subfolder's Web.Config; here it
        /// supplies only the UI and API URLs.
        /// </summary>
        string GetValueFromUIConfig(string attributeName, BootstrapperApplication bootstrapperApplication, string configLocation)
        {
            try
            {
                var config = XDocument.Load(configLocation + @"\Ui\Web.Config");

                return config?.Element("configuration")?.Element("system.webServer")?.Element("aspNetCore")?.Element("environmentVariables")?.Elements("environmentVariable")
                    .SingleOrDefault(x => x.Attribute("name").Value == attributeName).Attribute("value").Value;
            }
            catch (Exception exception)
            {
                bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Bundle] : Plan Upgrade : GetValueFromUIConfig(" + attributeName + ") Failed with: " + exception.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The database package is always requested Absent. AdminUI and the sample are each
        /// requested Absent when their remove flag is set and None otherwise.
        /// </summary>
        public void PlanModify(bool removeAdminUi, bool removeSample, BootstrapperApplication bootstrapper)
        {

            DataBasePackage.RequestedState = RequestState.Absent;

            if (SampleIdentityServerPackage.CurrentState == PackageState.Absent)
            {
                SampleIdentityServerPackage.RequestedState = RequestState.Absent;

            }

            if (removeAdminUi)
            {
                AdminUIPackage.RequestedState = RequestState.Absent;
            }
            else
            {
                AdminUIPackage.RequestedState = RequestState.None;
            }

            if (removeSample)
            {
                SampleIdentityServerPackage.RequestedState = RequestState.Absent;
            }
            else
            {
                SampleIdentityServerPackage.RequestedState = RequestState.None;
            }

            // The whole bundle is uninstalled when nothing would remain: the sample is not
            // installed and AdminUI is being removed, or AdminUI is not installed and the sample
            // is being removed, or both are being removed. For example, removeAdminUi true and
            // removeSample false with no sample installed takes this first branch, while keeping
            // an installed AdminUI and removing the sample plans a Modify.
            if (SampleIdentityServerPackage.CurrentState == PackageState.Absent && AdminUIPackage.RequestedState == RequestState.Absent)
            {
                bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            }
            else if (AdminUIPackage.CurrentState == PackageState.Absent && SampleIdentityServerPackage.RequestedState == RequestState.Absent)
            {
                bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            }
            else if (AdminUIPackage.RequestedState == RequestState.Absent && SampleIdentityServerPackage.RequestedState == RequestState.Absent)
            {
                bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            }
            else
            {
                bootstrapper.Engine.Plan(LaunchAction.Modify);
            }


        }
    }

}
