using System;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public partial class AndroidForegroundService
    {
        /// <summary>
        /// With Wi-Fi, a dropped link is restarted at once instead of at its next retry; without
        /// Wi-Fi, a scan looks for a network. A scan that fails is logged once until the link
        /// connects again.
        /// </summary>
        internal void VerifyNetworkAndConnection()
        {
            if (DeviceHelper.IsWifiAvailable(_androidConnectivityMgr))
            {
                if (!_commService.IsConnected)
                {
                    _commService.RestartConnection();
                }
            }
            else if (!_wifiManager.StartScanEx(out Exception exception) && _shouldWarnFailedWifiScan)
            {
                _shouldWarnFailedWifiScan = false;
                _logMgr.LogInternally(string.Format("Wi-Fi scan failed to start while disconnected - {0}", exception), EventLogSeverities.Warning);
            }
        }
    }
}
