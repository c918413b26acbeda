using Android.Content;
using Android.Net;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Tells the foreground service when Wi-Fi comes or goes, so it can reconnect or look for a
    /// network.
    /// </summary>
    public class WifiChangeReceiver : BroadcastReceiver
    {
        private readonly AndroidForegroundService _service;
        private readonly ConnectivityManager _connectivityManager;
        private bool _isWifiAvailable;
        private bool _isRegistered;

        public WifiChangeReceiver(AndroidForegroundService service, ConnectivityManager connectivityManager)
        {
            _service = service;
            _connectivityManager = connectivityManager;
        }

        public void Start()
        {
            if (!_isRegistered)
            {
                _isWifiAvailable = DeviceHelper.IsWifiAvailable(_connectivityManager);
                _service.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
                _isRegistered = true;
            }
        }

        public void Stop()
        {
            if (_isRegistered)
            {
                _service.UnregisterReceiver(this);
                _isRegistered = false;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Only a change of the Wi-Fi state counts; other connectivity news is ignored.
            bool isWifiAvailable = DeviceHelper.IsWifiAvailable(_connectivityManager);
            if (isWifiAvailable != _isWifiAvailable)
            {
                _isWifiAvailable = isWifiAvailable;
                _service.VerifyNetworkAndConnection();
            }
        }
    }
}
