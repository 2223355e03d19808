/*
 * Drives a WiX bootstrapper UI. It reads package and feature data from the manifest file beside
 * the assembly, hooks the engine's detect, plan and apply events, and picks a screen from the
 * launch action, the detected bundle version and the package state. Screens are IInnerScreen
 * instances; while one is current, the shell copies its button visibility, text and enabled flags
 * into bound properties and listens to its NextEnabledCheck and UpdateBusyEvent events.
 * InitShellViewModel must run before engine callbacks or commands, since it sets
 * BootstrapperApplication and CurrentScreen, which most members read. Progress percentages are
 * clamped and turned into a bar width measured from the view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BootstrapperUI.Model;
using BootstrapperUI.ViewModel;
using Stylet;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Action = System.Action;
using Math = System.Math;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace BootstrapperUI.View
{
    public class ShellViewModel : Conductor<IScreen>.StackNavigation
            , IHandle
    {
        /// <summary>
        /// Read from the engine's command line through BootstrapperApplication, so this and
        /// DisplayMode are only usable after InitShellViewModel has set it.
        /// </summary>
        public LaunchAction RunMode => BootstrapperApplication.Command.Action;
        public Display DisplayMode => BootstrapperApplication.Command.Display;

        /// <summary>
        /// Shared model handed to every screen; detect and plan handlers read and write its
        /// packages, features and mode flags.
        /// </summary>
        public Bundle Bundle { get; set; }

        private BootstrapperApplication _bootstrapperApplication;
        public BootstrapperApplication BootstrapperApplication
        {
            get => _bootstrapperApplication;
            set => SetAndNotify(ref _bootstrapperApplication, value);
        }

        /// <summary>
        /// The screen the shell's buttons act on. ActivateItem, BackCommand and AdvancedCommand all
        /// change it, and it must be non-null before any of them runs because each unsubscribes
        /// from it first.
        /// </summary>
        public IInnerScreen CurrentScreen
        {
            get => _currentScreen;
            set => SetAndNotify(ref _currentScreen, value);
        }

        public IInnerScreen PreviousScreen
        {
            get => _previousScreen;
            set => SetAndNotify(ref _previousScreen, value);
        }

        /// <summary>
        /// Navigation history used as a stack: the last entry is the newest and is what BackCommand
        /// returns to.
        /// </summary>
        public List<IInnerScreen> PreviousScreens
        {
            get => _previousScreens;
            set => SetAndNotify(ref _previousScreens, value);
        }

        bool AdminUIInstalled;
        bool ISInstalled;

        /// <summary>
        /// Pixel width of the progress bar, kept between 0 and the view's rendered width; while
        /// View is null that width is 0, so the value is 0.
        /// </summary>
        public int MenuProgressValue
        {
            get => _menuProgressValue;
            set
            {
                var validValue = ValidateValue(value);
                SetAndNotify(ref _menuProgressValue, validValue);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            set => SetAndNotify(ref _cancelText, value);
        }

        public string InstallerHeaderText
        {
            get => _installHeaderText;
            set => SetAndNotify(ref _installHeaderText, value);
        }

        /// <summary>
        /// Setting this clamps to 0..100 and then recomputes MenuProgressValue, so both progress
        /// properties stay in step. For example, 150 is stored as 100, and -5 as 0.
        /// </summary>
        public int MenuProgressPercentage
        {
            get => _menuProgressPercentage;
            set
            {
                var safeValue = Math.Max(Math.Min(value, 100), 0);
                SetAndNotify(ref _menuProgressPercentage, safeValue);
                SetProgressValue(MenuProgressPercentage);
            }
        }

        public bool UIBusy
        {
            get => uiBusy;
            set => SetAndNotify(ref uiBusy, value);
        }

        public bool UICancelVisible
        {
            get => uiCancelVisible;
            set => SetAndNotify(ref uiCancelVisible, value);
        }

        public bool UIAdvancedVisible
        {
            get => uiAdvancedVisible;
            set => SetAndNotify(ref uiAdvancedVisible, value);
        }

        public bool UIBackVisible
        {
            get => uiBackVisible;
            set => SetAndNotify(ref uiBackVisible, value);
        }

        public bool UINextVisible
        {
            get => uiNextVisible;
            set => SetAndNotify(ref uiNextVisible, value);
        }

        public bool UIUninstallVisible
        {
            get => uiUninstallVisible;
            set => SetAndNotify(ref uiUninstallVisible, value);
        }

        public string UIHeaderNotification
        {
            get => uiHeaderNotification;
            set => SetAndNotify(ref uiHeaderNotification, value);
        }

        public string UINextText
        {
            get => uiNextText;
            set => SetAndNotify(ref uiNextText, value);
        }

        public bool UINextEnabled
        {
            get => uiNextEnabled;
            set => SetAndNotify(ref uiNextEnabled, value);
        }

        public bool UICancelEnabled
        {
            get => uiCancelEnabled;
            set => SetAndNotify(ref uiCancelEnabled, value);
        }

        public bool UIBackEnabled
        {
            get => uiBackEnabled;
            set => SetAndNotify(ref uiBackEnabled, value);
        }

        public bool UIAdvancedEnabled
        {
            get => uiAdvancedEnabled;
            set => SetAndNotify(ref uiAdvancedEnabled, value);
        }

        public bool UIUninstallEnabled
        {
            get => uiUninstallEnabled;
            set => SetAndNotify(ref uiUninstallEnabled, value);
        }

        bool uiCancelVisible;
        bool uiAdvancedVisible;
        bool uiBackVisible;
        bool uiNextVisible;
        bool uiUninstallVisible;
        string uiHeaderNotification;
        string uiNextText;
        bool uiNextEnabled;
        bool uiCancelEnabled;
        bool uiAdvancedEnabled;
        bool uiUninstallEnabled;
        bool uiBackEnabled;
        bool uiBusy;
        /// <summary>
        /// Enabled states saved by UpdateBusyEvent when a screen turns busy and restored when it
        /// stops. All are false until the first busy notification.
        /// </summary>
        bool _busyStoreCancelState;
        bool _busyStoreAdvancedState;
        bool _busyStoreBackState;
        bool _busyStoreNextState;
        bool _busyStoreUninstallState;
        private int ValidateValue(int value) =>
            Math.Min(Math.Max(0, value), ViewWidth()); //clamps value between 0 and width of render box

        /// <summary>
        /// Read on the view's own thread: engine callbacks (ApplyComplete makes the migrations screen,
        /// which sets the progress) come on the engine's thread, where the view can't be read.
        /// </summary>
        private int ViewWidth() => View == null ? 0 : Convert.ToInt32(View.Dispatcher.Invoke(() => View.RenderSize.Width));


        private List<IInnerScreen> _previousScreens;
        private IInnerScreen _currentScreen;
        private IInnerScreen _previousScreen;

        private string _cancelText;
        private int _menuProgressValue;
        private int _menuProgressPercentage;
        private string _installHeaderText;


        /// <summary>
        /// Integer division drops the fraction of a percent. For a width of 450, one percent is 4
        /// pixels, so 50% gives 200 and 100% gives 400.
        /// </summary>
        private int ConvertPercentageToWidth(int percentage)
        {
            var onePercentWidth = ViewWidth() / 100;
            var res = percentage * onePercentWidth;
            return res;
        }

        /// <summary>
        /// Every manifest element is looked up by this namespace; an element name without it finds
        /// nothing.
        /// </summary>
        readonly XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>
        /// Initialize reads the manifest into Bundle before the PercentageUpdate handler is
        /// attached. Setting the percentage to 10 here gives a bar width of 0, because View is not
        /// yet set.
        /// </summary>
        public ShellViewModel()
        {
            Bundle = new Bundle();
            InstallerHeaderText = "AdminUI Installation";
            CancelText = "Cancel";
            PreviousScreens = new List<IInnerScreen>();
            Initialize();
            Bundle.PercentageUpdate += PackageStateTrackerOnPercentageUpdate;
            MenuProgressPercentage = 10;
        }

        /// <summary>
        /// Attaches the engine and shows the main screen first. The silent check only requests a
        /// close and then carries on with setup.
        /// </summary>
        public void InitShellViewModel(BootstrapperApplication bootstrapperApplication)
        {
            BootstrapperApplication = bootstrapperApplication;

            if (this.DisplayMode == Display.Embedded || this.DisplayMode == Display.None)
            {
                this.RequestClose();
            }

            // CurrentScreen gets a value here before any ActivateItem call, since ActivateItem
            // unsubscribes from the current screen and needs one to exist.
            MainViewModel mainViewModel = new MainViewModel(bootstrapperApplication, Bundle, RunMode);
            CurrentScreen = mainViewModel;
            UpdateNavigation();
            mainViewModel.InitialiseCompleted += MainViewModelOnInitialiseCompleted;

            this.UICancelVisible = CurrentScreen.GetHasCancel();
            this.UIBackVisible = CurrentScreen.GetHasBack();
            this.UINextVisible = CurrentScreen.GetHasNext();
            this.UINextText = CurrentScreen.GetNextButtonText();
            this.UINextEnabled = CurrentScreen.GetNextEnabled();
            this.UIHeaderNotification = CurrentScreen.GetHeaderNotificationText();
            this.UIAdvancedEnabled = true;
            this.UIUninstallEnabled = true;
            this.UIBackEnabled = true;
            this.UICancelEnabled = true;

            // Stores the running bundle's own version, read from the engine's version variables.
            this.Bundle.BundledVersion = bootstrapperApplication.Engine.VersionVariables["WixBundleVersion"];

            BootstrapperApplication = bootstrapperApplication;

            BootstrapperApplication.Error += new EventHandler<ErrorEventArgs>(this.BootstrapperUI_ErrorHandling);
            BootstrapperApplication.DetectRelatedBundle += this.OnDetectRelatedBundle;
            BootstrapperApplication.DetectPackageComplete += this.SetPackageDetectedState;
            BootstrapperApplication.DetectRelatedMsiPackage += this.HandleExistingPackageDetected;
            BootstrapperApplication.DetectMsiFeature += this.SetFeatureDetectedState;
            BootstrapperApplication.DetectComplete += this.BootstrapperUI_DetectComplete;
            BootstrapperApplication.PlanBegin += this.Bootstrapper_PlanBegin;
            BootstrapperApplication.PlanPackageBegin += this.SetPackagePlannedState;
            BootstrapperApplication.PlanMsiFeature += this.SetFeaturePlannedState;
            BootstrapperApplication.PlanComplete += this.BootstrapperOnPlanComplete;
            BootstrapperApplication.ExecuteMsiMessage += this.Bootstrapper_ExecuteMsiMessage;
            BootstrapperApplication.Progress += this.Bootstrapper_Progress;
            BootstrapperApplication.ExecuteFilesInUse += this.Bootstrapper_ExecuteFilesInUse;
            BootstrapperApplication.ExecutePackageBegin += this.Bootstrapper_ExecutePackageBegin;
            BootstrapperApplication.ExecutePackageComplete += this.Bootstrapper_ExecutePackageComplete;
            BootstrapperApplication.ApplyComplete += this.OnApplyComplete;

            // Detection starts only after every handler above is attached, so no detect event
            // arrives without its handler.
            BootstrapperApplication.Engine.Detect();
        }

        /// <summary>
        /// Only called when the engine finds a related bundle, so InstalledVersion and
        /// RequestedOperation keep their defaults on a clean machine.
        /// </summary>
        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            this.Bundle.ProductCode = e.ProductCode;
            this.Bundle.InstalledVersion = e.Version;
            this.Bundle.RequestedOperation = e.Operation;
            this.Bundle.RelationType = e.RelationType;
        }

        /// <summary>
        /// Copies the version and operation of an installed related MSI onto the matching manifest
        /// package.
        /// </summary>
        private void HandleExistingPackageDetected(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            BundlePackage package = this.Bundle.Packages.FirstOrDefault((pkg) => pkg.Id == e.PackageId);
            package.CurrentVersion = e.Version;
            package.RequestedOperation = e.Operation;
        }

        /// <summary>
        /// Records each package's detected state. DetectComplete reads it, for example to see
        /// whether the AdminUI package is present.
        /// </summary>
        private void SetPackageDetectedState(object sender, DetectPackageCompleteEventArgs e)
        {
            BundlePackage package = this.Bundle.Packages.FirstOrDefault((pkg) => pkg.Id == e.PackageId);
            PackageState state = e.State;
            package.CurrentState = state;
        }

        private void SetFeatureDetectedState(object sender, DetectMsiFeatureEventArgs e)
        {
            BundlePackage x = this.Bundle.Packages.FirstOrDefault(pkg => pkg.Id == e.PackageId);
            var y = x.Features.FirstOrDefault(ft => ft.Id == e.FeatureId);
            x.Features.Add(y);
        }

        /// <summary>
        /// The per-package and per-feature detect handlers are detached here, so a later detect
        /// does not update the model again; the related-bundle and related-MSI handlers stay
        /// attached.
        /// </summary>
        private void BootstrapperUI_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            BootstrapperApplication.DetectPackageComplete -= this.SetPackageDetectedState;
            BootstrapperApplication.DetectMsiFeature -= this.SetFeatureDetectedState;
            BootstrapperApplication.DetectComplete -= this.BootstrapperUI_DetectComplete;

            // Starts as the main screen, which remains the choice for Uninstall and any launch
            // action not listed below.
            IScreen screen = new MainViewModel(BootstrapperApplication, Bundle, RunMode);
            if (this.Bundle.RequestedOperation == RelatedOperation.MajorUpgrade)
            {
                this.Bundle.UpgradeMode = true;
            }
            switch (this.RunMode)
            {
                case LaunchAction.Install:
                    {
                        // With no related bundle, InstalledVersion is null, the comparison is null
                        // and the test is false. An installed 2.2 compares below 2.3 and gets the
                        // not-supported screen; 2.3 or later goes on to the present-package check.
                        if (this.Bundle.InstalledVersion?.CompareTo(new Version(2, 3)) < 0)
                        {
                            screen = new NotSupportedViewModel(BootstrapperApplication, Bundle);
                        }
                        else if (this.Bundle.AdminUIPackage.CurrentState == PackageState.Present)
                        {
                            this.Bundle.ModifyMode = true;
                            screen = new ModifyViewModel(BootstrapperApplication, Bundle);
                        }
                        else
                        {
                            screen = new MainViewModel(BootstrapperApplication, Bundle, RunMode);
                        }

                        break;
                    }
                case LaunchAction.Modify:
                    {
                        this.Bundle.ModifyMode = true;
                        screen = new ModifyViewModel(BootstrapperApplication, Bundle);
                        break;
                    }
                case LaunchAction.Uninstall:
                    {
                        this.Bundle.UninstallMode = true;
                        // A silent uninstall starts planning straight away with no user input; the
                        // main screen is still activated below.
                        if (this.DisplayMode == Display.Embedded || this.DisplayMode == Display.None) //silent uninstall
                        {
                            this.Bundle.PlanUninstall(BootstrapperApplication);
                        }

                        break;
                    }
            }

            ActivateItem(screen);
        }

        private void Bootstrapper_PlanBegin(object sender, PlanBeginEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[PlanBegin] Calling PlanBegin");
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, " [Package Count] | " + e.PackageCount);
        }

        /// <summary>
        /// Replaces the state the engine proposes for each package with the RequestedState the
        /// screens put on the model, so the plan follows the user's choices.
        /// </summary>
        private void SetPackagePlannedState(object sender, PlanPackageBeginEventArgs planPackageBeginEventArgs)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[PlanPackageBegin] Calling PlanPackageBegin");
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, planPackageBeginEventArgs.PackageId + " | " + planPackageBeginEventArgs.State);
            var pkgId = planPackageBeginEventArgs.PackageId;
            BundlePackage bundlePackage = this.Bundle.Packages.FirstOrDefault(p => p.Id == pkgId);
            planPackageBeginEventArgs.State = bundlePackage.RequestedState;
        }


        /// <summary>
        /// Does the same for each MSI feature. First needs both the package and the feature to
        /// exist in the model that Initialize built from the manifest.
        /// </summary>
        private void SetFeaturePlannedState(object sender, PlanMsiFeatureEventArgs planMsiFeatureEventArgs)
        {
            var x = this.Bundle.Packages.First(p => p.Id == planMsiFeatureEventArgs.PackageId).Features.First(feat => feat.Id == planMsiFeatureEventArgs.FeatureId);
            planMsiFeatureEventArgs.State = x.RequestedState;
        }

        private void BootstrapperOnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            BootstrapperApplication.PlanComplete -= this.BootstrapperOnPlanComplete;
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[PlanComplete] Calling PlanComplete");
            BootstrapperApplication.PlanComplete -= this.BootstrapperOnPlanComplete;

            // Plan status is an HRESULT, where negative means failure; on failure nothing is
            // applied and no screen changes.
            if (e.Status >= 0) //if plan successful, then apply. else, something went wrong.
            {
                BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[PlanComplete] e.Status >= 0, calling Apply");
                BootstrapperApplication.Engine.Apply(IntPtr.Zero);
            }
        }

        private void Bootstrapper_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[ExecutePackageComplete] Complete package | {e.PackageId}");
        }

        /// <summary>
        /// Sets the package name the progress screen shows. Packages not in the manifest show an
        /// empty name.
        /// </summary>
        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[ExecutePackageBegin] Calling ExecutePackageBegin");
            BundlePackage package = this.Bundle.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            if (package == null)
            {
                this.Bundle.ProgressTracker.CurrentlyProcessingPackageName = string.Empty;
                return;
            }
            this.Bundle.ProgressTracker.CurrentlyProcessingPackageName = package.DisplayName;
        }

        /// <summary>
        /// Detached on first call, so only the first apply completion is handled.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[OnApplyComplete] Calling OnApplyComplete");
            BootstrapperApplication.ApplyComplete -= this.OnApplyComplete;

            if (e.Result == Result.Abort || e.Result == Result.Cancel)
            {
                this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ApplyComplete] User Cancellation Detected");
                // Quit is requested and no completion screen is activated while the engine shuts
                // down.
                this.BootstrapperApplication.Engine.Quit(0);
                return;
            }

            // A failed apply ends the engine with its status as the exit code and shows no
            // completion screen.
            if (e.Status < 0)
            {
                this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ApplyComplete] Apply failed with status " + e.Status);
                this.BootstrapperApplication.Engine.Quit(e.Status);
                return;
            }

            switch (RunMode)
            {
                // During an Install run the model's mode flags decide the screen: a modify or
                // uninstall shows completion, while a fresh install or upgrade goes to the
                // database schema screen.
                case LaunchAction.Install:

                    if (this.Bundle.UninstallMode || this.Bundle.ModifyMode)
                    {
                        ActivateItem(new CompletionViewModel(BootstrapperApplication, Bundle, CompletionState.UninstallSuccessful));
                    }
                    else
                    {
                        ActivateItem(new DatabaseSchemaDetailsViewModel(BootstrapperApplication, Bundle));
                    }
                    break;
                case LaunchAction.Uninstall:
                    {
                        this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ApplyComplete] Uninstall Successful");
                        if (this.DisplayMode == Display.Embedded || this.DisplayMode == Display.None)
                        {
                            BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ApplyComplete] Uninstall Successful, Silent mode; closing installer.");
                            BootstrapperApplication.Engine.Quit(0);
                            return;
                        }

                        ActivateItem(new CompletionViewModel(BootstrapperApplication, Bundle, CompletionState.UninstallSuccessful));
                        break;
                    }

                case LaunchAction.Modify:
                    {
                        ActivateItem(new CompletionViewModel(BootstrapperApplication, Bundle, CompletionState.UninstallSuccessful));
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// The message is built before the silent check. When silent, it returns with e.Result
        /// unchanged, so the engine's default applies.
        /// </summary>
        private void Bootstrapper_ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ExecuteFilesInUse] Calling ExecuteFilesInUse");
            StringBuilder str = new StringBuilder("The following files are currently in use. Please close the applications that are using them.");
            foreach (string file in e.Files)
            {
                str.AppendLine(" - " + file);
            }

            if (this.DisplayMode == Display.Embedded || this.DisplayMode == Display.None)
            {
                return;
            }

            // Any answer other than OK, including closing the dialog, cancels the package.
            if (System.Windows.MessageBox.Show(str.ToString(), "Files In Use", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) != System.Windows.MessageBoxResult.OK)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Every progress event updates the shared tracker. The busy screen is swapped in only when
        /// the current screen is not one, tested by its exact runtime type.
        /// </summary>
        private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Progress] Calling Progress - ");
            this.Bundle.ProgressTracker.CurrentComponentProgressPercentage = e.ProgressPercentage;
            this.Bundle.ProgressTracker.OverallProgressPercentage = e.OverallPercentage;
            if (this.CurrentScreen.GetType() != typeof(BootstrapperUI.ViewModel.BusyViewModel))
            {
                this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Progress] - Activating BusyViewModel");
                ActiveItem = new BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, true);
            }
        }

        private void Bootstrapper_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the buttons once the main screen has finished loading, then detaches so later
        /// loads do not trigger it.
        /// </summary>
        private void MainViewModelOnInitialiseCompleted(object sender, EventArgs e)
        {
            UpdateNavigation();
            (sender as MainViewModel).InitialiseCompleted -= MainViewModelOnInitialiseCompleted;
        }

        /// <summary>
        /// Detaches the shell from the old screen's events before switching, so that screen can no
        /// longer change the buttons. UpdateNavigation then attaches to the new one; items passed
        /// in are expected to implement IInnerScreen.
        /// </summary>
        public override void ActivateItem(IScreen item)
        {
            CurrentScreen.NextEnabledCheck -= UpdateNextEnabled;
            CurrentScreen.UpdateBusyEvent -= UpdateBusyEvent;
            base.ActivateItem(item);
            CurrentScreen = item as IInnerScreen;
            UpdateNavigation();
        }

        /// <summary>
        /// Copies the current screen's button settings into the bound properties and subscribes to
        /// its events. The uninstall button's visibility is not set here.
        /// </summary>
        public void UpdateNavigation()
        {
            this.UICancelVisible = CurrentScreen.GetHasCancel();
            this.UIAdvancedVisible = CurrentScreen.GetHasAdvanced();
            this.UIBackVisible = CurrentScreen.GetHasBack();
            this.UINextVisible = CurrentScreen.GetHasNext();
            this.UINextText = CurrentScreen.GetNextButtonText();
            this.UIHeaderNotification = CurrentScreen.GetHeaderNotificationText();
            this.UINextEnabled = CurrentScreen.GetNextEnabled();
            CurrentScreen.NextEnabledCheck += UpdateNextEnabled;
            CurrentScreen.UpdateBusyEvent += UpdateBusyEvent;

            // The checks run in order and later ones win: with both UpgradeMode and ModifyMode
            // set, the header reads "Modify AdminUI".
            if (Bundle.UninstallMode)
            {
                InstallerHeaderText = "Uninstall AdminUI";
            }

            if (Bundle.UpgradeMode)
            {
                InstallerHeaderText = "Upgrade AdminUI";
            }

            if (Bundle.ModifyMode)
            {
                InstallerHeaderText = "Modify AdminUI";
            }

            this.UpdateButtonStrings(currentScreen: CurrentScreen);
        }

        /// <summary>
        /// The schema screen's cancel button means skipping migrations, so its text differs there;
        /// every other screen gets "Cancel".
        /// </summary>
        private void UpdateButtonStrings(IInnerScreen currentScreen)
        {
            if (currentScreen is DatabaseSchemaDetailsViewModel)
            {
                this.CancelText = "Skip migrations";
                return;
            }
            this.CancelText = "Cancel";
        }

        /// <summary>
        /// When busy, saves every button's enabled state and disables them all. When not busy,
        /// restores the last saved states rather than asking the screen again.
        /// </summary>
        private void UpdateBusyEvent(object sender, EventArgs e)
        {
            var busyState = CurrentScreen.IsBusy();
            if (busyState)
            {
                _busyStoreCancelState = this.UICancelEnabled;
                _busyStoreAdvancedState = this.UIAdvancedEnabled;
                _busyStoreBackState = this.UIBackEnabled;
                _busyStoreNextState = this.UINextEnabled;
                _busyStoreUninstallState = this.UIUninstallEnabled;
                this.UICancelEnabled = !busyState;
                this.UIAdvancedEnabled = !busyState;
                this.UIBackEnabled = !busyState;
                this.UINextEnabled = !busyState;
                this.UIUninstallEnabled = !busyState;
            }
            else
            {
                this.UICancelEnabled = _busyStoreCancelState;
                this.UIAdvancedEnabled = _busyStoreAdvancedState;
                this.UIBackEnabled = _busyStoreBackState;
                this.UINextEnabled = _busyStoreNextState;
                this.UIUninstallEnabled = _busyStoreUninstallState;
            }

            this.UIBusy = busyState;
        }

        private void SetProgressValue(int percentage)
        {
            MenuProgressValue = ConvertPercentageToWidth(percentage);
        }

        private void UpdateNextEnabled(object sender, EventArgs e)
        {
            UINextEnabled = CurrentScreen.GetNextEnabled();
        }

        /// <summary>
        /// Mutates the existing list and assigns the same instance back.
        /// </summary>
        private void PreviousScreenAdd(IInnerScreen screen)
        {
            var prevScreens = PreviousScreens;
            prevScreens.Add(screen);
            PreviousScreens = prevScreens;
        }

        /// <summary>
        /// Builds a new list without the newest entry. On an empty history Take(-1) returns
        /// nothing, so the result is still empty.
        /// </summary>
        private void PreviousScreenRemove()
        {
            var prevScreens = PreviousScreens;
            var secondLast = prevScreens.Take(prevScreens.Count - 1).ToList();
            PreviousScreens = secondLast;
        }

        private IInnerScreen PreviousScreensGetNewest()
        {
            return PreviousScreens.LastOrDefault();
        }

        /// <summary>
        /// Pushes the current screen onto the history, then lets that screen move forward itself;
        /// the shell does not refresh its buttons here.
        /// </summary>
        public void NextCommand()
        {
            this._bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ShellViewModel] Calling Next");
            if (CurrentScreen.GetHasNext())
            {
                this._bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ShellViewModel] Has Next");
                PreviousScreenAdd(CurrentScreen);
                PreviousScreen = PreviousScreensGetNewest();
                CurrentScreen.NextCommand();
                this._bootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ShellViewModel] Post-Next");
            }
        }

        /// <summary>
        /// Detaches from the leaving screen, lets it run its own back step, then makes the newest
        /// history entry current and drops it from the history. An empty history makes
        /// CurrentScreen null.
        /// </summary>
        public void BackCommand()
        {
            CurrentScreen.NextEnabledCheck -= UpdateNextEnabled;
            CurrentScreen.UpdateBusyEvent -= UpdateBusyEvent;
            CurrentScreen.BackCommand();
            CurrentScreen = PreviousScreensGetNewest();
            PreviousScreenRemove();
            UpdateNavigation();
        }

        /// <summary>
        /// Asks for confirmation, with wording that depends on whether migrations are being
        /// skipped. Only a Yes answer reaches the screen's own cancel.
        /// </summary>
        public void CancelCommand()
        {
            if (CurrentScreen.GetHasCancel())
            {
                System.Windows.MessageBoxResult result;
                if (CurrentScreen is DatabaseSchemaDetailsViewModel)
                {
                    result = System.Windows.MessageBox.Show("Are you sure you want to skip migrations and exit the installer?", "Migrations", System.Windows.MessageBoxButton.YesNo);
                }
                else
                {
                    result = System.Windows.MessageBox.Show("Are you sure you wish to Exit?", "Cancel Installation", System.Windows.MessageBoxButton.YesNo);
                }

                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    CurrentScreen.CancelCommand();
                }
            }
        }

        /// <summary>
        /// The newest history entry is the screen just pushed, so the advanced action runs on the
        /// same screen, and Back can return to it later.
        /// </summary>
        public void AdvancedCommand()
        {
            if (CurrentScreen.GetHasAdvanced())
            {
                PreviousScreenAdd(CurrentScreen);
                CurrentScreen = PreviousScreensGetNewest();
                CurrentScreen.AdvancedCommand();
                UpdateNavigation();
            }
        }

        /// <summary>
        /// Shows a busy screen without waiting for input, then plans an uninstall. That drives the
        /// plan handlers, and PlanComplete then calls Apply.
        /// </summary>
        public void UninstallCommand()
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[UninstallExecute] Calling UninstallExecute");
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[Uninstall] - Activating BusyViewModel");
            ActivateItem(new BootstrapperUI.ViewModel.BusyViewModel(BootstrapperApplication, Bundle, Bundle.ProgressTracker, false));
            BootstrapperApplication.Engine.Plan(LaunchAction.Uninstall);
        }

        /// <summary>
        /// Mirrors the bundle's own percentage into the bar; the setter clamps it and recomputes
        /// the width.
        /// </summary>
        private void PackageStateTrackerOnPercentageUpdate(object sender, EventArgs e)
        {
            MenuProgressPercentage = Bundle.ProgressPercentage;
        }

        /// <summary>
        /// Builds the package list from the manifest, then attaches each feature to its package by
        /// PackageId in both directions. First requires every feature's package to be listed.
        /// </summary>
        public void Initialize()
        {
            var XDoc = ApplicationData;

            string displayName = XDoc.Element(ManifestNamespace + "WixBundleProperties").Attribute("DisplayName").Value;
            var yrBundlePackages = XDoc.Descendants(ManifestNamespace + "WixPackageProperties")
                                      .Select(x => new BundlePackage(x));

            this.Bundle.Packages.AddRange(yrBundlePackages);

            foreach (XElement featureElement in XDoc.Descendants(ManifestNamespace + "WixPackageFeatureInfo"))
            {
                PackageFeature feature = new PackageFeature(featureElement);
                BundlePackage pkg = this.Bundle.Packages.First(p => p.Id == feature.PackageId);
                pkg.Features.Add(feature);
                feature.Package = pkg;
            }
        }

        /// <summary>
        /// Reads and parses the manifest file from the assembly's folder each time it is read, and
        /// returns its root element in the manifest namespace.
        /// </summary>
        public XElement ApplicationData
        {
            get
            {
                var assemblyFolder = Path.GetDirectoryName(GetType().Assembly.Location);

                using (StreamReader sr = new StreamReader(Path.Combine(assemblyFolder, "BootstrapperApplicationData.xml")))
                {
                    return XDocument.Parse(sr.ReadToEnd()).Element(ManifestNamespace + "BootstrapperApplicationData");
                }
            }
        }

        private void BootstrapperUI_ErrorHandling(object sender, ErrorEventArgs e)
        {
            this.BootstrapperApplication.Engine.Log(LogLevel.Verbose, "[ErrorHandling] - Error - " + e.ErrorCode + " | " + e.ErrorMessage);
            System.Windows.MessageBoxButton msgbox = System.Windows.MessageBoxButton.OK;
            // The low four bits of the hint choose the button set. The WinForms codes mapped here
            // are OK 0, OKCancel 1, YesNoCancel 3 and YesNo 4; any other code falls back to OK.
            switch (e.UIHint & 0xF)
            {
                case (int)System.Windows.Forms.MessageBoxButtons.OK:
                    msgbox = System.Windows.MessageBoxButton.OK;
                    break;
                case (int)System.Windows.Forms.MessageBoxButtons.OKCancel:
                    msgbox = System.Windows.MessageBoxButton.OKCancel;
                    break;
                case (int)System.Windows.Forms.MessageBoxButtons.YesNoCancel:
                    msgbox = System.Windows.MessageBoxButton.YesNoCancel;
                    break;
                case (int)System.Windows.Forms.MessageBoxButtons.YesNo:
                    msgbox = System.Windows.MessageBoxButton.YesNo;
                    break;
                default:
                    break;
            }

            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.None;

            // When silent, no dialog is shown and e.Result stays as the engine set it.
            if (this.DisplayMode == Display.Embedded || this.DisplayMode == Display.None)
            {
                return;
            }

            // Shows the dialog on a view's dispatcher, because engine events come on the engine's
            // thread. It prefers the active screen's view and falls back to the shell's.
            var dispatcher = this.ActiveItem?.View?.Dispatcher ?? this.View?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            dispatcher.Invoke(() =>
            {
                result = System.Windows.MessageBox.Show(e.ErrorMessage, "", msgbox, System.Windows.MessageBoxImage.Error);
            });

            // The answer is passed back only when the hint's code matches the buttons shown. For
            // example, a hint of 2 shows OK (code 0), so the result is left alone; the answer is
            // cast to the engine's Result by its numeric value.
            if ((e.UIHint & 0xF) == (int)msgbox)
            {
                e.Result = (Result)result;
            }
        }
    }
}
