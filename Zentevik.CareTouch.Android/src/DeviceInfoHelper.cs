using Android;
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Widget;
using AndroidX.Core.Content;
using Zentevik.CareTouch.Business;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform.Android;


namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Supplies device identity, phone number, screen traits and call start-up for the business
    /// layer, always using the application context.
    /// </summary>
    public class DeviceInfoHelper : IDeviceInfoHelper, IComponentResolvable
    {
        public string GetDeviceUniqueId()
        {
            // Requirements for Device ID are:
            //      1. Cannot be deleted by the user
            //      2. Case and format insensitive
            //      3. Only Roman characters and numbers
            //      4. Is not change with changes in the Operating System version
            //
            // MacAddress fits the requirements for Android OS prior to API 23: MarshMellow
            // In addition, it would not require an additional request to access the READ_PHONE_STATE system permission.
            // For Android OS API 26: Oreo and higher, the value of Settings.Secure.ANDROID_ID fits the requirements.  
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.O)
            {
                // Below API 26 the Wi-Fi MAC address is tried first; an empty result falls through
                // to ANDROID_ID.
                var macAddress = HardwareHelper.GetWifiMacAddress(Application.Context);
                if (!string.IsNullOrEmpty(macAddress))
                {
                    return macAddress;
                }
            }

            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public string GetPhoneNumber()
        {
            // Line1Number is read only when READ_PHONE_STATE is granted, and any exception from it
            // is swallowed, so callers get an empty string rather than a failure.
            var telephonyManager = (TelephonyManager)Application.
                                                     Context.
                                                     GetSystemService(global::Android.
                                                                          Content
                                                                          .Context.
                                                                          TelephonyService);

            if (ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.ReadPhoneState) ==
                global::Android.Content.PM.Permission.Granted)

                try
                {
                    // IC-835 - Error reading  hone number
                    return telephonyManager.Line1Number;
                }
                catch
                {
                    // ignore phone number error
                }

            return string.Empty;
        }


        public void TurnOnScreen()
        {
            // Wakes the screen for 10000 ms, that is 10 seconds.
            DeviceHelper.TurnOnScreen(Application.Context, 10000);
        }

        public string GetDeviceDisplayName()
        {
            return Build.Model;
        }

        public bool StartVoiceCall(string number)
        {
            return VoiceCommunicationHelper.StartVoiceCall(number);
        }

        public bool IsLargeScreenDevice()
        {
            return HardwareHelper.IsTabletDevice(Application.Context);
        }

        public float GetPixelsPerInch()
        {
            return HardwareHelper.GetPixelsPerInchX(Application.Context);
        }
    }
}
