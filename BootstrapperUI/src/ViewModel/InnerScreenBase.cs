using BootstrapperUI.Model;
using BootstrapperUI.View;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stylet;
using System;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// Base for wizard pages: holds the shared bootstrapper and bundle, and supplies default button
    /// behaviour and visibility for the hosting stack conductor.
    /// </summary>
    public abstract class InnerScreenBase : Screen, IInnerScreen, IDisposable
    {
        public BootstrapperApplication BootstrapperApplication { get; set; }
        public Bundle Bundle { get; set; }
        public ProgressTracker ProgressTracker { get; set; }
        /// <summary>
        /// Null when the screen is not hosted in a stack conductor, so callers use ?. and
        /// navigation silently does nothing.
        /// </summary>
        protected Conductor<IScreen>.StackNavigation parent => (Parent as Conductor<IScreen>.StackNavigation);

        public InnerScreenBase(BootstrapperApplication bootstrapperApplication, Bundle bundle)
        {
            BootstrapperApplication = bootstrapperApplication;
            Bundle = bundle;
        }


        /// <summary>
        /// Used to automatically bind back to the viewmodel and handle the internal next functionality
        /// </summary>
        public virtual void NextCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[{GetType()}] - Next Command");
        }

        /// <summary>
        /// Used to automatically bind back to the viewmodel and handle the internal back functionality
        /// </summary>
        public virtual void BackCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[{GetType()}] - Back Command");

            (Parent as Conductor<IScreen>.StackNavigation)?.GoBack();
        }

        /// <summary>
        /// Used to automatically bind back to the viewmodel and handle the internal cancel/exit functionality
        /// </summary>
        public virtual void CancelCommand()
        {
            BootstrapperApplication.Engine.Log(LogLevel.Verbose, $"[{GetType()}] - Cancel Command");
            // 1602 is the Windows Installer "user cancelled" exit code; screens that need another
            // outcome override this.
            BootstrapperApplication.Engine.Quit(1602);
        }

        /// <summary>
        /// Used to automatically bind back to the viewmodel and handle the internal advanced functionality
        /// </summary>
        public virtual void AdvancedCommand()
        {

        }

        /// <summary>
        /// Method that controls/determines if the Advanced button is visible or not
        /// </summary>
        public virtual bool GetHasAdvanced() => false;

        /// <summary>
        /// Method that controls/determines if the Back button is visible or not
        /// </summary>
        public virtual bool GetHasBack() => true;

        /// <summary>
        /// Method that controls/determines if the Cancel button is visible or not
        /// </summary>
        public virtual bool GetHasCancel() => true;

        /// <summary>
        /// Controls whether the Next button is visible.
        /// </summary>
        public virtual bool GetHasNext() => true;

        /// <summary>
        /// Method that controls/determines if the Next button is enabled or not
        /// </summary>
        public virtual bool GetNextEnabled() => true;
        /// <summary>
        /// Raised through InvokeNextCheck so the host re-queries GetNextEnabled; the sender is this
        /// screen and the args are null.
        /// </summary>
        public event EventHandler NextEnabledCheck;

        public void InvokeNextCheck() => NextEnabledCheck?.Invoke(this, null);
        public void InvokeBusyCheck() => UpdateBusyEvent?.Invoke(this, null);
        
        public virtual string GetNextButtonText() => "Next";

        public virtual string GetHeaderNotificationText() => string.Empty;

        /// <summary>
        /// The host asks this when UpdateBusyEvent fires, via InvokeBusyCheck.
        /// </summary>
        public virtual bool IsBusy() => false;

        public event EventHandler UpdateBusyEvent; 
        
        public virtual void Dispose()
        {
        }
    }
}
