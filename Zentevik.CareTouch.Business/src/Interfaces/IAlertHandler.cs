using System;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Shows alert dialogs and snackbars for a view model.
    /// </summary>
    public interface IAlertHandler
    {
        void ShowAlert(string title, string message, string buttonText = "", Action buttonHandler = null);

        void ShowAlert(AlertHandlerArguments alertDetails);

        /// <summary>
        /// The default of -1 is the platform's short snackbar length.
        /// </summary>
        void ShowSnackbar(string msg, int delayInMilliseconds = -1);

        void DismissAlert();
    }
}
