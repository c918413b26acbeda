/*
 * Writes to the Android log under a fixed tag, shows toasts, and appends Wi-Fi connection details
 * to log messages. On API S and later, the constructor registers a Wi-Fi network callback that
 * keeps the latest WifiInfo, and GetFormattedLog reads it. On earlier versions, GetFormattedLog
 * gets WifiInfo from DeviceHelper instead.
 */
using System.Text;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Util;
using Android.Widget;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class LogHelper : ILogHelper, IComponentResolvable
    {
        /// <summary>
        /// Tag passed with every Log call, so all of this helper's entries can be filtered together
        /// in logcat.
        /// </summary>
        private const string Name = "CareAssist";
        private readonly NetworkCallback _networkCallback;

        public LogHelper()
        {
            // From API S, WifiInfo comes from NetworkCapabilities.TransportInfo, and the callback
            // needs the location-sensitive flag for SSID and BSSID to be filled in; below S,
            // _networkCallback stays null.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
            {
                NetworkRequest request = new NetworkRequest.Builder().AddTransportType(TransportType.Wifi).Build();
                var connectivityManager = Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
                _networkCallback = new NetworkCallback((int)NetworkCallbackFlags.IncludeLocationSensitiveInfo);
                // Capability updates reach the callback asynchronously, so its WifiInfo is null
                // until the first OnCapabilitiesChanged arrives.
                connectivityManager.RequestNetwork(request, _networkCallback);
            }
        }

        public string GetFormattedLog(string message)
        {
            StringBuilder finalLog = new StringBuilder(message);
            WifiInfo wifiInfo;
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
            {
                // May be null right after construction or before any Wi-Fi network is reported;
                // the null check below then returns the message unchanged.
                wifiInfo = _networkCallback.WifiInfo;
            }
            else
            {
                wifiInfo = DeviceHelper.GetDeprecatedWifiInfo();
            }

            if (wifiInfo is not null)
            {
                var ssid = wifiInfo.SSID;
                var bssid = wifiInfo.BSSID;
                var rssi = wifiInfo.Rssi;
                var linkSpeed = wifiInfo.LinkSpeed;
                var frequency = wifiInfo.Frequency;
                // SSID and BSSID are added only when non-empty, while RSSI, frequency and link
                // speed are added whenever WifiInfo exists. Example: "Sent" with SSID "Ward", no
                // BSSID, RSSI -60, 5180 and 433 gives "Sent, SSID: Ward, RSSI: -60, Frequency:
                // 5180MHz, LinkSpeed: 433Mbps".
                if (!string.IsNullOrEmpty(ssid))
                {
                    finalLog.Append(", SSID: ").Append(ssid);
                }

                if (!string.IsNullOrEmpty(bssid))
                {
                    finalLog.Append(", BSSID: ").Append(bssid);
                }

                finalLog.Append(", RSSI: ").Append(rssi);
                finalLog.Append(", Frequency: ").Append(frequency).Append("MHz");
                finalLog.Append(", LinkSpeed: ").Append(linkSpeed).Append("Mbps");
            }

            return finalLog.ToString();
        }

        public void LogInternally(string msg, EventLogSeverities severity = EventLogSeverities.Information)
        {
            switch (severity)
            {
                case EventLogSeverities.Error:
                    Log.Error(Name, msg);
                    break;

                case EventLogSeverities.Warning:
                    Log.Warn(Name, msg);
                    break;

                case EventLogSeverities.Verbose:
                    Log.Verbose(Name, msg);
                    break;

                // Any severity not listed falls to this label and is logged at Info level, the
                // same as Information.
                default:
                case EventLogSeverities.Information:
                    Log.Info(Name, msg);
                    break;
            }
        }

        /// <summary>
        /// Posting to a main-looper Handler queues the toast even when already on the UI thread, so
        /// it appears after the current work returns.
        /// </summary>
        public void ShowTextLog(string text)
        {
            // have to ensure the toast is shown on the main thread.
            new Handler(Application.Context.MainLooper).Post(
                () =>
                {
                    Toast.MakeText(Application.Context, text, ToastLength.Short).Show();
                });
        }

        /// <summary>
        /// Holds the WifiInfo from the latest capabilities change; each update replaces the
        /// previous value.
        /// </summary>
        private class NetworkCallback : ConnectivityManager.NetworkCallback
        {
            public WifiInfo WifiInfo
            {
                get;
                private set;
            }

            public NetworkCallback(int flags) : base(flags)
            {
            }

            public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
            {
                base.OnCapabilitiesChanged(network, networkCapabilities);
                // TransportInfo is cast to WifiInfo, which matches the Wi-Fi-only request built in
                // the constructor.
                WifiInfo = (WifiInfo)networkCapabilities.TransportInfo;
            }
        }
    }
}
