using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Shown when AdminUI is already installed: offers to remove AdminUI, the sample IdentityServer, or
    /// both (each only when installed), then plans the modify and shows the busy screen while it is
    /// applied.
    /// </summary>
    public class ModifyViewModel : InnerScreenBase
    {
        private bool _removeAdminUI;
        private bool _removeSample;

        /// <summary>
        /// Read from the package state on every access, with no change notification. The view sees
        /// the state at the moment it binds.
        /// </summary>
        public bool AdminUIInstalled => Bundle.AdminUIPackage.CurrentState == PackageState.Present;

        public bool SampleInstalled => Bundle.SampleIdentityServerPackage.CurrentState == PackageState.Present;

        public bool RemoveAdminUI
        {
            get => _removeAdminUI;
            set
            {
                SetAndNotify(ref _removeAdminUI, value);
                // Re-evaluating Next after each change keeps the button in step with the two
                // options.
                InvokeNextCheck();
            }
        }

        public bool RemoveSample
        {
            get => _removeSample;
            set
            {
                SetAndNotify(ref _removeSample, value);
                InvokeNextCheck();
            }
        }

        public ModifyViewModel(BootstrapperApplication bootstrapperApplication, Bundle bundle)
            : base(bootstrapperApplication, bundle)
        {
        }

        public override void NextCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[Modify] Remove AdminUI: {RemoveAdminUI}, remove sample: {RemoveSample}");
            // Busy screen first, then the plan, in the same order as on the start screen.
            parent?.ActivateItem(new BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, false));
            Bundle.PlanModify(RemoveAdminUI, RemoveSample, BootstrapperApplication);
        }

        /// <summary>
        /// Both options start false, so Next stays disabled until at least one removal is chosen.
        /// </summary>
        public override bool GetNextEnabled() => RemoveAdminUI || RemoveSample;

        public override string GetNextButtonText() => "Remove";

        public override bool GetHasBack() => false;

        public override string GetHeaderNotificationText() => "Modify AdminUI";
    }
}
