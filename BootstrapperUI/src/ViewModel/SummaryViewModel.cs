using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// The last page of an install once its migrations have run or been skipped: where AdminUI is
    /// installed, its database provider and the ports of its UI and API, from the engine variables.
    /// Finish closes the installer's window, which ends the bootstrapper application.
    /// </summary>
    public class SummaryViewModel : InnerScreenBase
    {
        public string InstallDirectory { get; }

        public string DatabaseProvider { get; }

        public string UiPort { get; }

        public string ApiPort { get; }

        public SummaryViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle)
            : base(bootstrapperApplication, bundle)
        {
            InstallDirectory = ReadVariable("InstallDirAUI");
            DatabaseProvider = ReadVariable("DatabaseProviderSelection");
            UiPort = ReadVariable("UiPort");
            ApiPort = ReadVariable("ApiPort");
        }

        private string ReadVariable(string name)
        {
            var variables = BootstrapperApplication.Engine.StringVariables;
            return variables.Contains(name) ? variables[name] : string.Empty;
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            Bundle.ProgressPercentage = 100;
        }

        public override void NextCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Summary] Finish");
            parent?.RequestClose();
        }

        public override string GetNextButtonText() => "Finish";

        public override bool GetHasBack() => false;

        public override bool GetHasCancel() => false;
    }
}
