/*
 * Shows the default migration screen, where every schema starts checked and the IdentityServer and
 * Identity connection strings are pre-filled from engine variables. On an upgrade it first copies
 * the provider and both connection strings out of the installed Api Web.Config into those engine
 * variables, so the existing configuration becomes the default. Next snapshots the flags and two
 * strings into a CheckedStorage, builds the deferred migration map and opens the progress screen,
 * or the completion screen if nothing is checked. Advanced hands the same snapshot to the detailed
 * screen instead. CheckedStorage, at the end, is the plain carrier between these screens.
 */
using Microsoft.Win32;
using Stylet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MigrationRunner;

namespace BootstrapperUI.ViewModel
{
    public class DatabaseSchemaDetailsViewModel : InnerScreenBase
    {
        /// <summary>
        /// Assigned only by NextCommand and AdvancedCommand, so it stays null until one of them
        /// runs.
        /// </summary>
        private CheckedStorage _checkedStorage;

        public CheckedStorage CheckedStorage
        {
            get => _checkedStorage;
            set => SetAndNotify(ref _checkedStorage, value);
        }

        /// <summary>
        /// ProgramPath read from the registry in LoadConfiguration. It is reused both for the
        /// Web.Config path and for the migration runner's folder.
        /// </summary>
        private string installDir;

        #region Properties

        private string _identityServerConnectionStringText;

        public string IdentityServerConnectionStringText
        {
            get => _identityServerConnectionStringText;
            set => SetAndNotify(ref _identityServerConnectionStringText, value);
        }

        private string _identityConnectionStringText;

        public string IdentityConnectionStringText
        {
            get => _identityConnectionStringText;
            set => SetAndNotify(ref _identityConnectionStringText, value);
        }

        private bool _checkedIdentityServer;

        public bool CheckedIdentityServer
        {
            get => _checkedIdentityServer;
            set => SetAndNotify(ref _checkedIdentityServer, value); 
        }

        private bool _checkedIdentity;
        
        public bool CheckedIdentity
        {
            get => _checkedIdentity;
            set => SetAndNotify(ref _checkedIdentity, value);
        }

        private bool _checkedSAML;

        public bool CheckedSAML
        {
            get => _checkedSAML;
            set => SetAndNotify(ref _checkedSAML, value);
        }

        private bool _checkedWSFed;

        public bool CheckedWSFed
        {
            get => _checkedWSFed;
            set => SetAndNotify(ref _checkedWSFed, value);
        }

        private bool _checkedAudit;

        public bool CheckedAudit
        {
            get => _checkedAudit;
            set => SetAndNotify(ref _checkedAudit, value);
        }

        private bool _checkedAdminUI;

        public bool CheckedAdminUI
        {
            get => _checkedAdminUI;
            set => SetAndNotify(ref _checkedAdminUI, value);
        }

        #endregion

        public void ViewMigrationsCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose,
                "[IdentityServerSettings] - Opening IdentityServer Migrations");

            // Starts the help page through the shell, so the user's default browser opens it.
            Process.Start("https://docs.example/documentation/adminui/Migrations/Migrations_Help/");
        }


        public DatabaseSchemaDetailsViewModel(BootstrapperApplication bootstrapper, View.Bundle bundle) : base(bootstrapper, bundle)
        {
            // Selects everything within the migration options
            CheckedAdminUI = true;
            CheckedIdentityServer = true;
            CheckedIdentity = true;
            CheckedWSFed = true;
            CheckedSAML = true;
            CheckedAudit = true;

            // LoadConfiguration touches only the two connection strings, so the flags set above
            // stay true until the user clears them. Any exception from an upgrade config read is
            // rethrown there, so construction fails as well.
            LoadConfiguration(bootstrapper);

            Bundle.ProgressPercentage = 96;
        }

        /// <summary>
        /// Order matters: the upgrade step writes engine variables that the two checks at the end
        /// then read. On an upgrade, the text boxes therefore show the values found in the
        /// installed Web.Config.
        /// </summary>
        private void LoadConfiguration(BootstrapperApplication bootstrapper)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey adminUIRegKey =
                    hklm.OpenSubKey($@"SOFTWARE\RenviRex\AdminUI"))
                {
                    installDir = (string)adminUIRegKey.GetValue("ProgramPath");
                }
            }

            if (Bundle.UpgradeMode)
            {
                try
                {
                    // The walk goes configuration, system.webServer, aspNetCore,
                    // environmentVariables and collects every environmentVariable element. If any
                    // element on the way is missing, the ?. chain yields null, and the first
                    // ReadEnvironmentVaribles call then throws ArgumentNullException from
                    // FirstOrDefault, which lands in the catch below.
                    var environmentVariables = XDocument.Load(installDir + @"\Api\Web.Config")
                        ?.Element("configuration")
                        ?.Element("system.webServer")
                        ?.Element("aspNetCore")
                        ?.Element("environmentVariables")
                        ?.Elements("environmentVariable")
                        ?.ToList();
                    
                    // Each call maps a Web.Config name to an engine variable: DbProvider to
                    // DatabaseProviderSelection, IdentityServerConnectionString to
                    // ISIdentityServerConnectionString, and IdentityConnectionString to
                    // ISIdentityConnectionString.
                    ReadEnvironmentVaribles("DatabaseProviderSelection", DbProviderName, environmentVariables);
                    ReadEnvironmentVaribles("ISIdentityServerConnectionString", IdentityServerConnName, environmentVariables);
                    ReadEnvironmentVaribles("ISIdentityConnectionString", IdentityConnName, environmentVariables);
                }
                catch (Exception ex)
                {
                    // The message is logged and the exception rethrown, so a missing or unreadable
                    // file stops the constructor.
                    BootstrapperApplication.Engine.Log(LogLevel.Error, ex.Message);
                    throw;
                }
            }

            // A value of exactly "0" leaves the text box unset, and any other value, including
            // empty, is copied. So "0" keeps the property null, while "" sets it to an empty
            // string; the same rule holds for the Identity string below.
            if (!string.Equals(bootstrapper.Engine.StringVariables["ISIdentityServerConnectionString"], "0"))
            {
                IdentityServerConnectionStringText = bootstrapper.Engine.StringVariables["ISIdentityServerConnectionString"];
            }

            if (!string.Equals(bootstrapper.Engine.StringVariables["ISIdentityConnectionString"], "0"))
            {
                IdentityConnectionStringText = bootstrapper.Engine.StringVariables["ISIdentityConnectionString"];
            }
        }

        /// <summary>
        /// Copies the value attribute of the first environmentVariable whose name attribute equals
        /// configNameAttribute into the named engine variable. A later duplicate is ignored and a
        /// missing value attribute stores an empty string. When nothing matches, the engine
        /// variable is left untouched.
        /// </summary>
        private void ReadEnvironmentVaribles(string sessionVarableName, string configNameAttribute, List<XElement> environmentVariables)
        {
            var environmentVariable = environmentVariables.FirstOrDefault(x => x.Attribute("name")?.Value == configNameAttribute);
            if (environmentVariable != null)
            {
                var value = environmentVariable.Attribute("value")?.Value ?? string.Empty;

                // Only the variable name is logged, never the value, which may be a connection
                // string.
                BootstrapperApplication.Engine.Log(LogLevel.Debug, $"Save Config {sessionVarableName}");
                BootstrapperApplication.Engine.StringVariables[sessionVarableName] = value;
            }
        }

        private const string DbProviderName = "DbProvider";
        private const string IdentityConnName = "IdentityConnectionString";
        private const string IdentityServerConnName = "IdentityServerConnectionString";

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            // Reapplied on each view load, not only in the constructor, so the bar reads 96
            // whenever this screen is shown.
            Bundle.ProgressPercentage = 96;
        }

        public override void NextCommand()
        {
            // Storing CheckBox Information
            var checker = new CheckedStorage(CheckedAdminUI, CheckedIdentityServer, CheckedSAML,
                CheckedWSFed, CheckedIdentity, CheckedAudit, IdentityServerConnectionStringText, IdentityConnectionStringText);

            // The snapshot goes to the progress screen together with the action map built next.
            CheckedStorage = checker;

            // Built before the flag test, so with nothing checked the map is empty and unused.
            var dict = GrabRunnerActions();

            BootstrapperApplication.Engine.Log(LogLevel.Verbose,"[MigrationsScreen] Calling Next");
            // If Parent is not a stack navigation conductor, the cast gives null and Next does
            // nothing beyond logging.
            var conductor = Parent as Conductor<IScreen>.StackNavigation;

            if (CheckedAdminUI || CheckedIdentityServer || CheckedSAML || CheckedWSFed || CheckedIdentity ||
                CheckedAudit)
            {
                conductor?.ActivateItem(new MigrationsProgressViewModel(BootstrapperApplication, Bundle, CheckedStorage, dict));
            }
            else
            {
                conductor?.ActivateItem(new CompletionViewModel(BootstrapperApplication, Bundle, CompletionState.InstallSuccessful));
            }
        }

        /// <summary>
        /// Hands the same snapshot to the detailed screen, which takes its flags and starting
        /// strings from it and builds its own action map.
        /// </summary>
        public override void AdvancedCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[DatabaseSchemaDetailsViewModel] Advanced");
            var checker = new CheckedStorage(CheckedAdminUI, CheckedIdentityServer, CheckedSAML,
                CheckedWSFed, CheckedIdentity, CheckedAudit, IdentityServerConnectionStringText, IdentityConnectionStringText);

            CheckedStorage = checker;
            
            (Parent as Conductor<IScreen>.StackNavigation)?.ActivateItem(
                new DatabaseSchemaDetailsAdvancedViewModel(BootstrapperApplication, Bundle, CheckedStorage));
        }

        /// <summary>
        /// Unlike the base class, which quits the engine with 1602, cancelling here moves on to the
        /// summary screen.
        /// </summary>
        public override void CancelCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose,
                "[CancelCommand] Calling ExitExecute (Migrations - Skip remaining actions");
            (Parent as Conductor<IScreen>.StackNavigation)?.ActivateItem(
                new SummaryViewModel(BootstrapperApplication, Bundle));
        }

        /// <summary>
        /// Advanced is shown only when the bundle is an advanced install, and Back is hidden on
        /// this screen.
        /// </summary>
        public override bool GetHasAdvanced() => Bundle.AdvancedInstall;
        public override bool GetHasBack() => false;
        public override string GetHeaderNotificationText() => $"Installing AdminUI";
        
        /// <summary>
        /// Has no per-schema strings: every schema other than Identity runs against the
        /// IdentityServer connection string, and Identity uses its own. The lambdas read the
        /// properties when invoked, while the provider name is captured once here.
        /// </summary>
        public Dictionary<MigrationType, Func<System.Threading.Tasks.Task<MigrationResult>>>
            GrabRunnerActions()
        {
            var runner = new AdminUIMigrationRunner("GalviZa.Manager.UI.dll", installDir + @"Api\");

            
            Dictionary<MigrationType, Func<System.Threading.Tasks.Task<MigrationResult>>> migrationActions =
                new Dictionary<MigrationType, Func<System.Threading.Tasks.Task<MigrationResult>>>();
            
            var dbProvider = BootstrapperApplication.Engine.StringVariables["DatabaseProviderSelection"];

            if (CheckedIdentityServer)
            {
                migrationActions.Add(MigrationType.IdentityServer, async () =>
                    await runner.RunIdentityServerMigrations(dbProvider,
                        IdentityServerConnectionStringText));
            }

            if (CheckedAdminUI)
            {
                migrationActions.Add(MigrationType.AdminUI, async () =>
                    await runner.RunExtendedConfigurationMigration(dbProvider, IdentityServerConnectionStringText));
            }

            if (CheckedWSFed)
            {
                migrationActions.Add(MigrationType.WSFed, async () =>
                    await runner.RunWsFedMigration(dbProvider, IdentityServerConnectionStringText));
            }

            if (CheckedSAML)
            {
                migrationActions.Add(MigrationType.SAML, async () =>
                    await runner.RunSamlMigration(dbProvider, IdentityServerConnectionStringText));
            }

            if (CheckedAudit)
            {
                migrationActions.Add(MigrationType.Audit, async () =>
                    await runner.RunAuditMigration(dbProvider, IdentityServerConnectionStringText));
            }

            if (CheckedIdentity)
            {
                migrationActions.Add(MigrationType.Identity, async () =>
                    await runner.RunIdentityMigration(dbProvider, IdentityConnectionStringText, false));
            }

            return migrationActions;
        }
    }

    /// <summary>
    /// Plain mutable snapshot of the six schema flags and two connection strings, passed from the
    /// default screen to the detailed and progress screens. The constructor's bool parameters are
    /// positional, in the order AdminUI, IdentityServer, SAML, WSFed, Identity, Audit, so swapping
    /// two of them at a call site compiles without error.
    /// </summary>
    public class CheckedStorage
    {
        public bool CheckedAdminUI;
        public bool CheckedIdentityServer;
        public bool CheckedSAML;
        public bool CheckedWSFed;
        public bool CheckedIdentity;
        public bool CheckedAudit;
        public string IdentityServerConnectionString;
        public string IdentityConnectionString;

        public CheckedStorage(bool checkedAdminUI, bool checkedIdentityServer, bool checkedSAML,
            bool checkedWSFed, bool checkedIdentity, bool checkedAudit, string identityServerConnectionString, string identityConnectionString)
        {
            CheckedAdminUI = checkedAdminUI;
            CheckedIdentityServer = checkedIdentityServer;
            CheckedSAML = checkedSAML;
            CheckedWSFed = checkedWSFed;
            CheckedIdentity = checkedIdentity;
            CheckedAudit = checkedAudit;
            IdentityServerConnectionString = identityServerConnectionString;
            IdentityConnectionString = identityConnectionString;
        }
    }
}
