/*
 * Receiver registered through LocalBroadcastManager, so it only gets intents sent through that
 * manager within the app, and it forwards each one to a callback. Unlike BroadcastReceiverEx,
 * every registration needs both a filter and an action; nothing is reused from an earlier call.
 */
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using System;

namespace Zentevik.Platform.Android
{
    [BroadcastReceiver]
    public class LocalBroadcastReceiverEx : BroadcastReceiver
    {
        private Action<Intent> _receiveAction;

        public LocalBroadcastReceiverEx()
        {
        }

        /// <summary>
        /// Builds a filter that matches a single action string.
        /// </summary>
        public void RegisterReceiver(Context context, string filterString, Action<Intent> receiveAction)
        {
            RegisterReceiver(context, new IntentFilter(filterString), receiveAction);
        }

        public void RegisterReceiver(Context context, IntentFilter filter, Action<Intent> receiveAction)
        {
            if (filter == null)
            {
                throw new ArgumentException("Filter cannot be null", nameof(filter));
            }

            // A new registration replaces the stored action.
            _receiveAction = receiveAction ?? throw new ArgumentException("No receive action provided", nameof(receiveAction));

            LocalBroadcastManager.GetInstance(context).RegisterReceiver(this, filter);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _receiveAction(intent);
        }

        public void UnregisterReceiver(Context context)
        {
            LocalBroadcastManager.GetInstance(context).UnregisterReceiver(this);
        }
    }
}
