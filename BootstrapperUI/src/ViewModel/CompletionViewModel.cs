using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    public enum CompletionState
    {
        InstallSuccessful,
        UninstallSuccessful
    }

    /// <summary>
    /// The last page after an apply: Finish closes the installer's window, which ends the bootstrapper
    /// application (AdminUIBootstrapper then tells the engine to quit).
    /// </summary>
    public class CompletionViewModel : InnerScreenBase
    {
        private string _headingText;

        public string HeadingText
        {
            get => _headingText;
            set => SetAndNotify(ref _headingText, value);
        }

        public CompletionState State { get; }

        public CompletionViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle, CompletionState state)
            : base(bootstrapperApplication, bundle)
        {
            State = state;

            if (state == CompletionState.InstallSuccessful)
            {
                HeadingText = "AdminUI has been installed";
            }
            else
            {
                // UninstallSuccessful also covers modify, so the heading depends on
                // Bundle.ModifyMode as read at construction.
                HeadingText = Bundle.ModifyMode ? "AdminUI has been modified" : "AdminUI has been uninstalled";
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // Forces the bundle's progress to 100 when the page appears, whatever the apply last
            // reported.
            Bundle.ProgressPercentage = 100;
        }

        public override void NextCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[Completion] Finish ({State})");
            // With no parent conductor, Finish only logs and the window stays open.
            parent?.RequestClose();
        }

        public override string GetNextButtonText() => "Finish";

        public override bool GetHasBack() => false;

        public override bool GetHasCancel() => false;
    }
}
