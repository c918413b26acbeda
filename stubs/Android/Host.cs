// Stands in for the Android platform: the host's side of it. A host program (a console stand-in for
// the device) sets these hooks and carries out what the app asks of the platform: activity and
// service starts, finishing activities, showing dialogs, notifications, alarms and main-thread work.
// It also holds what the host declares: the manifests' intent filters, Wi-Fi and app restrictions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>What the host reads from the app's resource files.</summary>
    public interface IHostResources
    {
        /// <summary>The root of the layout, not yet added to root (root only lends its layout parameters).</summary>
        View InflateLayout(Context context, int layoutId, ViewGroup root);

        void InflateMenu(Context context, int menuId, IMenu menu);

        /// <summary>Adds the preferences of an xml resource to the screen.</summary>
        void InflatePreferences(Context context, int xmlId, AndroidX.Preference.PreferenceGroup screen);

        /// <summary>The text of a value resource (string, integer, bool, color, dimension), or null.</summary>
        string GetValue(int id);

        Stream OpenRaw(int id);

        Stream OpenAsset(string fileName);
    }

    /// <summary>A request the app made of the platform, for the host to carry out.</summary>
    public sealed class HostRequest
    {
        public HostRequest(HostRequestKind kind, Context source, Intent intent, Activity activity = null, int requestCode = -1)
        {
            Kind = kind;
            Source = source;
            Intent = intent;
            Activity = activity;
            RequestCode = requestCode;
        }

        public HostRequestKind Kind { get; }

        public Context Source { get; }

        public Intent Intent { get; }

        /// <summary>The activity to finish or recreate.</summary>
        public Activity Activity { get; }

        public int RequestCode { get; }
    }

    public enum HostRequestKind
    {
        StartActivity,
        FinishActivity,
        RecreateActivity,
        StartService,
        StopService,
    }

    public static class PlatformHost
    {
        private static readonly ConcurrentQueue<Action> _pending = new ConcurrentQueue<Action>();
        private static readonly ConcurrentDictionary<string, Java.Lang.Object> _services = new ConcurrentDictionary<string, Java.Lang.Object>();

        /// <summary>The running application; the first Application created registers itself.</summary>
        public static Application Application { get; set; }

        public static string PackageName { get; set; } = "app.host";

        public static string VersionName { get; set; } = "1.0";

        /// <summary>Where the app's files go (FilesDir, CacheDir, ...).</summary>
        public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "android-host-data");

        public static IHostResources Resources { get; set; }

        /// <summary>
        /// Takes work posted to the app's main thread (handlers, View.Post, fragment transactions).
        /// Unset, posted work waits in a queue until RunPending.
        /// </summary>
        public static Action<Action> MainThreadPoster { get; set; }

        /// <summary>The main thread's managed id; unset, every thread counts as the main thread.</summary>
        public static int? MainThreadId { get; set; }

        public static bool IsMainThread => MainThreadId == null || MainThreadId == Environment.CurrentManagedThreadId;

        /// <summary>Activity starts, finishes and service starts/stops, in the order asked.</summary>
        public static ConcurrentQueue<HostRequest> Requests { get; } = new ConcurrentQueue<HostRequest>();

        /// <summary>Raised after a request is queued.</summary>
        public static event EventHandler RequestQueued;

        /// <summary>Dialogs on screen, the latest last.</summary>
        public static List<Dialog> ShowingDialogs { get; } = new List<Dialog>();

        /// <summary>Popup menus and popup windows on screen, the latest last.</summary>
        public static List<Java.Lang.Object> ShowingPopups { get; } = new List<Java.Lang.Object>();

        /// <summary>Short messages shown (toasts, snackbars), the latest last.</summary>
        public static List<string> Messages { get; } = new List<string>();

        /// <summary>Notifications posted, by id.</summary>
        public static ConcurrentDictionary<int, Notification> Notifications { get; } = new ConcurrentDictionary<int, Notification>();

        /// <summary>Alarms set, with the time (ms since the epoch) they are due.</summary>
        public static ConcurrentDictionary<PendingIntent, long> Alarms { get; } = new ConcurrentDictionary<PendingIntent, long>();

        /// <summary>The activities of the installed apps (this app's and the phone's own) and their intent filters.</summary>
        public static List<KeyValuePair<ComponentName, IntentFilter>> ManifestActivities { get; } = new List<KeyValuePair<ComponentName, IntentFilter>>();

        /// <summary>The receivers of the app's manifest and their intent filters (one with an empty filter when it has none).</summary>
        public static List<KeyValuePair<ComponentName, IntentFilter>> ManifestReceivers { get; } = new List<KeyValuePair<ComponentName, IntentFilter>>();

        /// <summary>The app restrictions that device management set for this app.</summary>
        public static Android.OS.Bundle ApplicationRestrictions { get; } = new Android.OS.Bundle();

        public static bool IsWifiConnected { get; set; } = true;

        /// <summary>Queues work for the main thread.</summary>
        public static void Post(Action action)
        {
            var poster = MainThreadPoster;
            if (poster != null)
            {
                poster(action);
            }
            else
            {
                _pending.Enqueue(action);
            }
        }

        /// <summary>Runs at once on the main thread, or posts from any other.</summary>
        public static void RunOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        public static void PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => Post(action));
        }

        /// <summary>Runs the queued main-thread work, including work queued while running; the count run.</summary>
        public static int RunPending()
        {
            int count = 0;
            while (_pending.TryDequeue(out var action))
            {
                action();
                count++;
            }
            return count;
        }

        public static Java.IO.File GetDirectory(string name)
        {
            var path = Path.Combine(DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>The system service of that name; the host may put its own in first.</summary>
        public static Java.Lang.Object GetSystemService(string name)
        {
            return _services.GetOrAdd(name, CreateService);
        }

        public static void SetSystemService(string name, Java.Lang.Object service) => _services[name] = service;

        private static Java.Lang.Object CreateService(string name)
        {
            switch (name)
            {
                case Context.ActivityService: return new ActivityManager();
                case Context.AlarmService: return new AlarmManager();
                case Context.AudioService: return new Android.Media.AudioManager();
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.LayoutInflaterService: return new LayoutInflater(Application);
                case Context.NotificationService: return new NotificationManager();
                case Context.PowerService: return new Android.OS.PowerManager();
                case Context.RestrictionsService: return new RestrictionsManager();
                case Context.TelephonyService: return new Android.Telephony.TelephonyManager();
                case Context.VibratorManagerService: return new Android.OS.VibratorManager();
                case Context.VibratorService: return new Android.OS.Vibrator();
                case Context.WifiService: return new Android.Net.Wifi.WifiManager();
                default: return null;
            }
        }

        internal static void Request(HostRequest request)
        {
            Requests.Enqueue(request);
            RequestQueued?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>An intent naming no class goes to the first activity whose manifest filter it matches.</summary>
        internal static void RequestActivityStart(Context source, Intent intent, int? requestCode)
        {
            var component = intent.Component ?? ManifestActivities.FirstOrDefault(pair => pair.Value.Matches(intent, true)).Key
                ?? throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " dat=" + intent.DataString + " }");
            Request(new HostRequest(HostRequestKind.StartActivity, source, new Intent(intent).SetComponent(component), null, requestCode ?? -1));
        }

        internal static void RequestServiceStart(Context source, Intent intent) => Request(new HostRequest(HostRequestKind.StartService, source, new Intent(intent)));

        internal static void RequestServiceStop(Context source, Intent intent) => Request(new HostRequest(HostRequestKind.StopService, source, new Intent(intent)));

        internal static void RequestFinish(Activity activity) => Request(new HostRequest(HostRequestKind.FinishActivity, activity, activity.Intent, activity));

        internal static void AddMessage(string message)
        {
            lock (Messages)
            {
                Messages.Add(message);
            }
        }
    }
}
