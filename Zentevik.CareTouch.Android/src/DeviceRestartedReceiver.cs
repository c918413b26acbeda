using System;
using Android.App;
using Android.Content;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Starts the foreground service again for a signed-in user: when the device has booted, and
    /// when a restart was queued because the app was closed or is about to crash.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class DeviceRestartedReceiver : BroadcastReceiver
    {
        private const int DefaultRestartDelay = 1000;

        public override void OnReceive(Context context, Intent intent)
        {
            if (AuthenticationMgr.Instance.UserStatus == UserStatuses.LoggedOut)
            {
                return;
            }

            var serviceIntent = new Intent(context, typeof(AndroidForegroundService));
            serviceIntent.PutExtra("EventCommunicationService.ServiceRequestKey", (int)ServiceStatuses.DeviceRestarted);
            context.StartForegroundService(serviceIntent);
        }

        /// <summary>
        /// Has the alarm manager send this receiver its start after the delay, in milliseconds.
        /// </summary>
        public static void QueueStartService(Context context, int delay = DefaultRestartDelay)
        {
            var intent = new Intent(context, typeof(DeviceRestartedReceiver));
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidLocalNotificationMgr.StartServiceRequestCode, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.Set(AlarmType.RtcWakeup, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + delay, pendingIntent);
        }
    }
}
