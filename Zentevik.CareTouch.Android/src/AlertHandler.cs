/*
 * Shows business-layer alerts as Android dialog fragments and snackbars on the activity passed in
 * at construction. Both ShowAlert overloads end in the argument-object version. That version moves
 * to the main thread before it builds a SimpleDialogFragmentEx, so callers on any thread can use
 * it. Button callbacks from the fragment are forwarded to the actions held in the arguments.
 * ShowSnackbar attaches its message to the view of the last fragment in the manager's list that
 * has one.
 */
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Google.Android.Material.Snackbar;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using Xamarin.Essentials;
using R = Android.Resource;

// ReSharper disable once CheckNamespace
namespace Zentevik.CareTouch.Android
{
    /// <summary>
    ///     Implements the IAlertHandler interface of the business layer to provide service to show a Android OS alert
    ///     dialog
    /// </summary>
    public class AlertHandler : IAlertHandler
    {
        /// <summary>
        /// Host activity whose support fragment manager shows the dialogs and supplies fragment
        /// views for snackbars; when it is null, ShowAlert builds and shows nothing.
        /// </summary>
        private readonly FragmentActivity _activity;

        public AlertHandler(FragmentActivity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Wraps the plain parameters in an AlertHandlerArguments that has only a positive button;
        /// an empty buttonText is replaced by the default OK label in the other overload.
        /// </summary>
        public void ShowAlert(string title, string message, string buttonText = "", Action buttonHandler = null)
        {
            var alertDetails = new AlertHandlerArguments
            {
                Title = title,
                Message = message,
                PositiveButtonText = buttonText,
                PositiveButtonAction = buttonHandler,
            };

            ShowAlert(alertDetails);
        }

        public void ShowAlert(AlertHandlerArguments alertDetails)
        {
            // The dialog is built directly when already on the main thread and posted to it
            // otherwise; in the posted case this method returns before the dialog exists.
            if (MainThread.IsMainThread)
            {
                DoShowAlert();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(DoShowAlert);
            }

            void DoShowAlert()
            {
                if (_activity != null)
                {
                    // The positive button always gets a label, because a null or empty
                    // PositiveButtonText becomes the localized ApplicationOk string; negative and
                    // neutral texts pass through as given.
                    var dialogFragment = new SimpleDialogFragmentEx(new SimpleDialogFragmentArgs
                    {
                        TitleString = alertDetails.Title,
                        MessageString = alertDetails.Message,
                        PositiveButtonString = string.IsNullOrEmpty(alertDetails.PositiveButtonText)
                                                   ? Business.Resources.Resx.AppResx.ApplicationOk
                                                   : alertDetails.PositiveButtonText,
                        NegativeButtonString = alertDetails.NegativeButtonText,
                        NeutralButtonString = alertDetails.NeutralButtonText,
                    });
                    // Each handler invokes its action only if one was supplied, so pressing a
                    // button with no action runs no caller code.
                    dialogFragment.SetPositiveHandler((obj, args) => { alertDetails.PositiveButtonAction?.Invoke(); });
                    dialogFragment.SetNegativeHandler((obj, args) => { alertDetails.NegativeButtonAction?.Invoke(); });
                    dialogFragment.SetNeutralHandler((obj, args) => { alertDetails.NeutralButtonAction?.Invoke(); });
                    dialogFragment.Show(_activity.SupportFragmentManager, "SimpleDialogFragmentEx");
                }
            }
        }

        /// <summary>
        /// The delay is handed to Snackbar.Make as its duration; the default is the LengthShort
        /// constant, not a count of milliseconds.
        /// </summary>
        public void ShowSnackbar(string msg, int delayInMilliseconds = Snackbar.LengthShort)
        {
            IList<Fragment> frags = _activity.SupportFragmentManager.Fragments;
            // Walks the fragments from last to first and stops at the first one with a created
            // view; null fragments and fragments without a view are skipped, and if none has a
            // view no snackbar is shown.
            for (int i = frags.Count - 1; i >= 0; i--)
            {
                var v = frags[i]?.View;
                if (v != null)
                {
                    Snackbar.Make(v, msg, delayInMilliseconds).Show();
                    return;
                }
            }
        }

        public void DismissAlert()
        {
        }
    }
}
