/*
 * Broadcast receiver registered on a given Context that forwards each received intent to a stored
 * callback. The filter and callback passed to RegisterReceiver are remembered, so a later call may
 * omit either one and reuse the earlier value.
 */
using Android.Content;
using System;

namespace Zentevik.Platform.Android
{
    [BroadcastReceiver]
    public class BroadcastReceiverEx : BroadcastReceiver
    {
        private Action<Intent> _receiveAction;
        private IntentFilter _filter;

        /// <summary>
        /// The first call must supply both a filter and an action, otherwise ArgumentException is
        /// thrown. Any non-null argument replaces the stored one.
        /// </summary>
        public void RegisterReceiver(Context context, IntentFilter filter = null, Action<Intent> receiveAction = null)
        {
            if (filter != null)
            {
                _filter = filter;
            }
            else if (_filter == null)
            {
                throw new ArgumentException("Filter cannot be null", nameof(filter));
            }

            if (receiveAction != null)
            {
                _receiveAction = receiveAction;
            }
            else if (_receiveAction == null)
            {
                throw new ArgumentException("No receive action provided", nameof(receiveAction));
            }

            context.RegisterReceiver(this, _filter);
        }

        public void UnregisterReceiver(Context context)
        {
            context.UnregisterReceiver(this);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _receiveAction(intent);
        }
    }
}
