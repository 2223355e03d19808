/*
 * Lets the user review and edit a connection string for each database schema before migrations
 * run, starting from the CheckedStorage snapshot taken on the default schema screen. The
 * constructor copies the six schema flags from that snapshot and then fills the text boxes, which
 * depend on those flags. On Next, GrabRunnerActions turns the checked flags and the current texts
 * into a map of deferred migration calls, and that map goes to the progress screen. With nothing
 * checked, the install goes straight to completion. Cancel quits the engine instead of navigating
 * anywhere.
 */
using System;
using System.Collections.Generic;
using MigrationRunner;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Stylet;

namespace BootstrapperUI.ViewModel
{
    public class DatabaseSchemaDetailsAdvancedViewModel : InnerScreenBase
    {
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

        private  string _auditConnectionStringText;
        public string AuditConnectionStringText
        {
            get => _auditConnectionStringText;
            set => SetAndNotify(ref _auditConnectionStringText, value); 
        }

        private string _samlConnectionStringText;
        public string SAMLConnectionStringText
        {
            get => _samlConnectionStringText;
            set => SetAndNotify(ref _samlConnectionStringText, value);
        }

        private string _wsfedConnectionStringText;
        public string WSFedConnectionStringText
        {
            get => _wsfedConnectionStringText;
            set => SetAndNotify(ref _wsfedConnectionStringText, value);
        }

        private string _adminUIExtendedConnectionStringText; 
        public string AdminUIExtendedConnectionStringText
        {
            get => _adminUIExtendedConnectionStringText;
            set =>  SetAndNotify(ref _adminUIExtendedConnectionStringText, value); 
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

        private  bool _checkedAudit; 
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

        /// <summary>
        /// Holds the snapshot passed to the constructor. SetVisibilities and SetStrings read it
        /// through the backing field, so it must be assigned before either runs.
        /// </summary>
        private CheckedStorage _checkedStorage;

        public CheckedStorage CheckedStorage
        {
            get => _checkedStorage;
            set => SetAndNotify(ref _checkedStorage, value);
        }

        #endregion

        public DatabaseSchemaDetailsAdvancedViewModel(
            BootstrapperApplication bootstrapper,
            View.Bundle bundle,
            CheckedStorage checkedStorage
        ) : base(bootstrapper, bundle)
        {
            // Null is rejected up front because every later step in the constructor dereferences
            // the snapshot.
            CheckedStorage = checkedStorage ?? throw new ArgumentNullException(nameof(checkedStorage));
            #region Storage

            // CheckedAdminUI and CheckedAudit are set only here, while the other four flags are
            // also refreshed by SetVisibilities.
            CheckedAdminUI = CheckedStorage.CheckedAdminUI;
            CheckedIdentityServer = CheckedStorage.CheckedIdentityServer;
            CheckedIdentity = CheckedStorage.CheckedIdentity;
            CheckedWSFed = CheckedStorage.CheckedWSFed;
            CheckedSAML = CheckedStorage.CheckedSAML;
            CheckedAudit = CheckedStorage.CheckedAudit;

            #endregion
            
            // Order matters here: SetStrings fills a text box only when its flag is true, so the
            // flags must already be in place.
            SetVisibilities();
            SetStrings();
        }

        /// <summary>
        /// Re-reads the IdentityServer, Identity, SAML and WSFed flags from the stored snapshot.
        /// Being public, it can be called again to resync these four flags with the snapshot
        /// object.
        /// </summary>
        public  void SetVisibilities()
        {
            CheckedIdentityServer = _checkedStorage.CheckedIdentityServer;
            CheckedIdentity = _checkedStorage.CheckedIdentity;
            CheckedSAML = _checkedStorage.CheckedSAML;
            CheckedWSFed = _checkedStorage.CheckedWSFed;
        }

        /// <summary>
        /// Fills each checked schema's text box from the snapshot, and unchecked ones keep their
        /// current value, which is null on a fresh screen. SAML, WSFed and AdminUI are seeded with
        /// the IdentityServer connection string, since the snapshot carries only that string and
        /// the Identity one.
        /// </summary>
        public void SetStrings()
        {
            if (CheckedIdentityServer)
            {
                IdentityServerConnectionStringText = _checkedStorage.IdentityServerConnectionString;
            }

            if (CheckedIdentity)
            {
                IdentityConnectionStringText = _checkedStorage.IdentityConnectionString;
            }

            if (CheckedSAML)
            {
                SAMLConnectionStringText = _checkedStorage.IdentityServerConnectionString;
            }

            if (CheckedWSFed)
            {
                WSFedConnectionStringText = _checkedStorage.IdentityServerConnectionString;
            }

            if (CheckedAdminUI)
            {
                AdminUIExtendedConnectionStringText = _checkedStorage.IdentityServerConnectionString;
            }

            // Audit is filled whether or not it is checked, from the engine's
            // AuditConnectionString variable. An empty, whitespace or "0" value falls back to the
            // IdentityServer string: "0" yields the IdentityServer text, while "Server=a" is kept
            // as is.
            var session = BootstrapperApplication.Engine.StringVariables["AuditConnectionString"];
            AuditConnectionStringText = string.IsNullOrWhiteSpace(session) || session == "0"
                ? _checkedStorage.IdentityServerConnectionString // If AuditConnection isn't specified use the IdentityServer connection as default
                : session;
        }
        
        /// <summary>
        /// Builds, without running anything, one deferred migration per checked schema, keyed by
        /// MigrationType so each key is added at most once. The lambdas read the text properties
        /// when invoked, not when built, so edits made after this call still reach the runner. The
        /// provider name, by contrast, is read once here and captured.
        /// </summary>
        public Dictionary<MigrationType, Func<System.Threading.Tasks.Task<MigrationResult>>> GrabRunnerActions()
        {
            
            string programPath;

            // The install folder comes from the ProgramPath value under the AdminUI key in the
            // 64-bit view of HKLM. Because the view is fixed, the lookup reads the same key from a
            // 32-bit process.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey adminUIRegKey =
                    hklm.OpenSubKey($@"SOFTWARE\RenviRex\AdminUI"))
                {
                    programPath = (string) adminUIRegKey.GetValue("ProgramPath");
                }
            }

            // The runner's folder is formed by plain concatenation, so "C:\App\" as ProgramPath
            // gives "C:\App\Api\".
            var runner = new AdminUIMigrationRunner("GalviZa.Manager.UI.dll", programPath + @"Api\");
                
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
                // A cleared AdminUI box falls back to the IdentityServer connection rather than
                // passing an empty string.
                migrationActions.Add(MigrationType.AdminUI, async () =>
                    await runner.RunExtendedConfigurationMigration(dbProvider,
                        string.IsNullOrWhiteSpace(AdminUIExtendedConnectionStringText)
                        ? IdentityServerConnectionStringText
                        : AdminUIExtendedConnectionStringText));
            }

            // WSFed, SAML and Audit use the same fallback as AdminUI: a blank or null text box
            // sends the IdentityServer string instead.
            if (CheckedWSFed)
            {
                migrationActions.Add(MigrationType.WSFed, async () =>
                    await runner.RunWsFedMigration(dbProvider, 
                        string.IsNullOrWhiteSpace(WSFedConnectionStringText) 
                        ? IdentityServerConnectionStringText 
                        : WSFedConnectionStringText));
            }

            if (CheckedSAML)
            {
                migrationActions.Add(MigrationType.SAML, async () =>
                    await runner.RunSamlMigration(dbProvider,
                        string.IsNullOrWhiteSpace(SAMLConnectionStringText) 
                        ? IdentityServerConnectionStringText 
                        : SAMLConnectionStringText));
            }

            // Identity passes its own text with no fallback, as IdentityServer does at the top,
            // even when the box is blank.
            if (CheckedIdentity)
            {
                migrationActions.Add(MigrationType.Identity, async () =>
                    await runner.RunIdentityMigration(dbProvider, IdentityConnectionStringText, false));
            }

            if (CheckedAudit)
            {
                migrationActions.Add(MigrationType.Audit, async () =>
                    await runner.RunAuditMigration(dbProvider, 
                        string.IsNullOrWhiteSpace(AuditConnectionStringText) 
                        ? IdentityServerConnectionStringText 
                        : AuditConnectionStringText));
            }

            return migrationActions;
        }

        /// <summary>
        /// Quits with exit code 259 rather than the base class's 1602, then disposes this screen,
        /// and nothing is navigated to.
        /// </summary>
        public override void CancelCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose,
                "[CancelCommand] Calling ExitExecute (Migrations Advanced - Skip remaining actions");
            BootstrapperApplication.Engine.Quit(259);
            Dispose();
        }

        public override void NextCommand()
        {
            // The map is built before the flag test, so when nothing is checked it is empty and
            // simply not used.
            var dict = GrabRunnerActions();
            
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ApplyComplete] Install Successful");
            // Any checked schema, AdminUI included, goes to the progress screen to run its action.
            if (CheckedIdentityServer || CheckedSAML || CheckedWSFed || CheckedIdentity || CheckedAudit || CheckedAdminUI)
            {
                // parent is the base class's cast of Parent to the stack navigation conductor. If
                // the screen is hosted elsewhere, the null check makes Next do nothing beyond
                // logging.
                parent?.ActivateItem(new MigrationsProgressViewModel(BootstrapperApplication, Bundle, CheckedStorage, dict));
            }
            else
            {
                parent?.ActivateItem(new CompletionViewModel(BootstrapperApplication, Bundle,
                    CompletionState.InstallSuccessful));
            }
        }

        public override string GetHeaderNotificationText() => $"Installing AdminUI";
    }
}
