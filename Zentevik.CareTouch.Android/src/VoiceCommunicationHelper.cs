using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using System.Runtime;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using Plugin.CurrentActivity;

namespace Zentevik.CareTouch.Android
{
    public sealed class VoiceCommunicationHelper
    {
        private const int RequestIdCallbackPermission = 1;
        private const string DefaultCallbackUriPrefix = "tel:";
        private static bool _callbackPermissionRequested;

        /// <summary>
        /// Determines if the user has accepted the permissions required to make a direct
        /// VoIP call.
        /// </summary>
        /// <param name="context">The application context.</param>
        public static bool IsCallbackPermissionGranted(Context context)
        {
            Permission permissionPhone = ContextCompat.CheckSelfPermission(context, Manifest.Permission.CallPhone);
            Permission permissionSip = ContextCompat.CheckSelfPermission(context, Manifest.Permission.UseSip);
            // Both CALL_PHONE and USE_SIP must be granted. Either one missing blocks the call.
            return (permissionPhone == Permission.Granted && permissionSip == Permission.Granted);
        }

        /// <summary>
        /// Return if permissions are permanently denied (and we can not request anymore)
        /// </summary>
        /// <param name="context">The application context</param>
        public static bool IsCallbackPermissionPermanentlyDenied(Activity context)
        {
            // ShouldShowRequestPermissionRationale also returns false before the first request, so
            // the permissions are not treated as permanently denied until they have been requested.
            if (!_callbackPermissionRequested)
            {
                return false;
            }
            return !ActivityCompat.ShouldShowRequestPermissionRationale(context, Manifest.Permission.CallPhone) && !ActivityCompat.ShouldShowRequestPermissionRationale(context, Manifest.Permission.UseSip);
        }

        /// <summary>
        /// Start a new voice call with the given phone number.
        /// The Care Event backend may define a pattern on how to format the phone number.
        /// In case this callback uri prefix is not included on the server, a default "tel:" is used by this method.
        /// </summary>
        /// <param name="number">The phone number to start the requested voice call.</param>
        /// <returns>True if the call is initiated, false otherwise.</returns>
        public static bool StartVoiceCall(string number)
        {
            // Uses whatever activity is current. That activity must be a FragmentActivity, or the
            // cast throws.
            return StartVoiceCall((FragmentActivity)CrossCurrentActivity.Current.Activity, number);
        }

        /// <summary>
        /// Start a new voice call with the given phone number.
        /// The Care Event backend may define a pattern on how to format the phone number.
        /// In case this callback uri prefix is not included on the server, a default "tel:" is used by this method.
        /// </summary>
        /// <param name="context">The Activity context.</param>
        /// <param name="number">The phone number to start the requested voice call.</param>
        /// <returns>True if the call is initiated, false otherwise.</returns>
        public static bool StartVoiceCall(FragmentActivity context, string number)
        {
            if (!IsCallbackPermissionGranted(context))
            {
                if (IsCallbackPermissionPermanentlyDenied(context))
                {
                    Toast.MakeText(context, AppResx.VoiceCommunicationPhonePermissionDisabled, ToastLength.Long).Show();
                }
                else
                {
                    // The result comes back through the activity's permission callback under
                    // RequestIdCallbackPermission. This call always returns false, so the user
                    // must tap again after granting.
                    _callbackPermissionRequested = true;
                    ActivityCompat.RequestPermissions(context, new string[]{ Manifest.Permission.CallPhone, Manifest.Permission.UseSip}, RequestIdCallbackPermission);
                }
                return false;
            }

            EventSettingsResponse server = CareTouchProvider.Instance.GetServerSettings();
            string action = EventMessageHelper.GetCallbackIntentAction(server);
            string prefix = EventMessageHelper.GetCallbackPrefixString(server, MobileDeviceTypes.Android);
            if (string.IsNullOrEmpty(action))
            {
                action = Intent.ActionCall;
            }
            
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = DefaultCallbackUriPrefix;
            }

            string uri;
            // A prefix with a {0} placeholder is treated as a format pattern. Otherwise the number
            // is appended. For example, "tel:" with "123" gives "tel:123".
            if (prefix.Contains("{0}"))
            {
                uri = StringHelper.Format(prefix, number);
            }
            else
            {
                uri = prefix + number;
            }

            global::Android.Net.Uri phoneUri = global::Android.Net.Uri.Parse(uri);
            Intent callIntent = new Intent(action, phoneUri);
            // A missing handler for the configured action or URI is reported in a dialog instead
            // of crashing the app.
            try
            {
                context.StartActivity(callIntent);
            }
            catch
            {
                // Here for incorrect callback configuration options if the Jabber/phone app doesn't recognize the action/uri.
                string message = string.Format(AppResx.ErrorsInvalidCallbackConfiguration, action, uri);
                SimpleDialogFragmentEx dialog = new SimpleDialogFragmentEx(AppResx.ApplicationError, message, AppResx.ApplicationOk);
                dialog.Show(context.SupportFragmentManager, "SimpleDialogFragmentEx");
                return false;
            }
            return true;
        }

        public VoiceCommunicationHelper()
        {
        }
    }
}
