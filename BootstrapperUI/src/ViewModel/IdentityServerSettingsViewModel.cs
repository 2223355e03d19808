using System;
using System.Collections.Generic;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// The settings of a fresh install, kept in the engine variables that an upgrade reads back from the
    /// installed Web.Config files (Bundle.PlanUpgrade): the authority, the ports of the UI and the API, the
    /// database provider and connection strings, and the licence key. When the sample IdentityServer is
    /// installed it is the authority, so its host and port are taken from the authority's URL. Install
    /// plans the install and shows the busy screen while it is applied.
    /// </summary>
    public class IdentityServerSettingsViewModel : InnerScreenBase
    {
        private string _authorityUrl;
        private string _uiPort;
        private string _apiPort;
        private string _databaseProvider;
        private string _identityServerConnectionString;
        private string _identityConnectionString;
        private string _licenceKey;

        /// <summary>
        /// The program's database providers (DbProvider).
        /// </summary>
        public List<string> DatabaseProviders { get; } = new List<string> { "SqlServer", "MySql", "PostgreSql", "Sqlite" };

        public string AuthorityUrl
        {
            get => _authorityUrl;
            set
            {
                SetAndNotify(ref _authorityUrl, value);
                InvokeNextCheck();
            }
        }

        public string UiPort
        {
            get => _uiPort;
            set
            {
                SetAndNotify(ref _uiPort, value);
                InvokeNextCheck();
            }
        }

        public string ApiPort
        {
            get => _apiPort;
            set
            {
                SetAndNotify(ref _apiPort, value);
                InvokeNextCheck();
            }
        }

        public string DatabaseProvider
        {
            get => _databaseProvider;
            set
            {
                SetAndNotify(ref _databaseProvider, value);
                InvokeNextCheck();
            }
        }

        public string IdentityServerConnectionString
        {
            get => _identityServerConnectionString;
            set
            {
                SetAndNotify(ref _identityServerConnectionString, value);
                InvokeNextCheck();
            }
        }

        public string IdentityConnectionString
        {
            get => _identityConnectionString;
            set
            {
                SetAndNotify(ref _identityConnectionString, value);
                InvokeNextCheck();
            }
        }

        public string LicenceKey
        {
            get => _licenceKey;
            set => SetAndNotify(ref _licenceKey, value);
        }

        public IdentityServerSettingsViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle)
            : base(bootstrapperApplication, bundle)
        {
            AuthorityUrl = ReadVariable("AuthorityUrl");
            UiPort = ReadVariable("UiPort");
            ApiPort = ReadVariable("ApiPort");
            DatabaseProvider = ReadVariable("DatabaseProviderSelection");
            IdentityServerConnectionString = ReadVariable("ISIdentityServerConnectionString");
            IdentityConnectionString = ReadVariable("ISIdentityConnectionString");
            LicenceKey = ReadVariable("LicenceKey");
        }

        /// <summary>
        /// The engine variable's value; "0" (the bundle's unset value) and a missing variable read as empty.
        /// </summary>
        private string ReadVariable(string name)
        {
            var variables = BootstrapperApplication.Engine.StringVariables;
            return variables.Contains(name) && variables[name] != "0" ? variables[name] : string.Empty;
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            Bundle.ProgressPercentage = 75;
        }

        public override bool GetNextEnabled() =>
            Uri.TryCreate(AuthorityUrl, UriKind.Absolute, out _)
            && int.TryParse(UiPort, out _)
            && int.TryParse(ApiPort, out _)
            && !string.IsNullOrWhiteSpace(DatabaseProvider)
            && !string.IsNullOrWhiteSpace(IdentityServerConnectionString)
            && !string.IsNullOrWhiteSpace(IdentityConnectionString);

        public override void NextCommand()
        {
            var variables = BootstrapperApplication.Engine.StringVariables;
            variables["AuthorityUrl"] = AuthorityUrl;
            variables["UiPort"] = UiPort;
            variables["ApiPort"] = ApiPort;
            variables["DatabaseProviderSelection"] = DatabaseProvider;
            variables["ISIdentityServerConnectionString"] = IdentityServerConnectionString;
            variables["ISIdentityConnectionString"] = IdentityConnectionString;
            variables["LicenceKey"] = LicenceKey ?? string.Empty;

            if (Bundle.IdentityServerInstall)
            {
                var authority = new Uri(AuthorityUrl);
                variables["ISHostName"] = authority.Host;
                variables["ISPort"] = authority.Port.ToString();
            }

            // Only the names are logged, keeping connection strings and the key out of the log.
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[IdentityServerSettings] Settings saved (provider {DatabaseProvider}); planning the install");
            parent?.ActivateItem(new BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, true));
            Bundle.PlanInstall(BootstrapperApplication);
        }

        public override string GetNextButtonText() => "Install";

        public override string GetHeaderNotificationText() => "Installing AdminUI";
    }
}
