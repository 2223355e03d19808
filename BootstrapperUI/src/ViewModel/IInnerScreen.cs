using System;

namespace BootstrapperUI.ViewModel
{
    /// <summary>
    /// A page of the installer shown inside the shell: the shell's Next, Back, Cancel and Advanced
    /// buttons call its commands, and ask it which buttons to show, the Next button's text and state,
    /// the header notification and whether it is busy.
    /// </summary>
    public interface IInnerScreen
    {
        void NextCommand();

        void BackCommand();

        void CancelCommand();

        void AdvancedCommand();

        bool GetHasAdvanced();

        bool GetHasBack();

        bool GetHasCancel();

        bool GetHasNext();

        bool GetNextEnabled();

        string GetNextButtonText();

        string GetHeaderNotificationText();

        bool IsBusy();

        /// <summary>
        /// Raised when GetNextEnabled may have changed.
        /// </summary>
        event EventHandler NextEnabledCheck;

        /// <summary>
        /// Raised when IsBusy may have changed.
        /// </summary>
        event EventHandler UpdateBusyEvent;
    }
}
