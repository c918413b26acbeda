// Stands in for the Android platform: Android.App (application, activities, services, dialogs,
// notifications, pending intents, alarms, the manifest attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool AutoRemoveFromRecents { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string TaskAffinity { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataHosts { get; set; }
        public string DataMimeType { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : ContextWrapper
    {
        private static readonly Lazy<Application> _fallback = new Lazy<Application>(() => new Application(false));

        /// <summary>The first application created is the running one.</summary>
        public Application() : this(true) { }

        public Application(IntPtr handle, JniHandleOwnership transfer) : this(true) { }

        private Application(bool isRunning)
        {
            if (isRunning && PlatformHost.Application == null)
            {
                PlatformHost.Application = this;
            }
        }

        /// <summary>The running application, or a bare context while none has been created.</summary>
        public static Context Context => (Context)PlatformHost.Application ?? _fallback.Value;

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }

        internal List<IActivityLifecycleCallbacks> ActivityCallbacks { get; } = new List<IActivityLifecycleCallbacks>();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => ActivityCallbacks.Add(callback);

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            var application = PlatformHost.Application;
            if (application != null)
            {
                foreach (var callback in application.ActivityCallbacks.ToArray())
                {
                    call(callback);
                }
            }
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }

    /// <summary>
    /// A screen. The host drives its lifecycle with the Perform* methods and shows ContentView.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        private Intent _intent;
        private string _title;

        public Activity() { }

        public Activity(IntPtr handle, JniHandleOwnership transfer) { }

        public Intent Intent
        {
            get => _intent;
            set => _intent = value;
        }

        public Application Application => PlatformHost.Application;

        private FrameLayout _contentFrame;

        /// <summary>The view set with SetContentView.</summary>
        public View ContentView { get; private set; }

        /// <summary>The frame (android.R.id.content) that holds the content view: the screen's root.</summary>
        public FrameLayout ContentFrame
        {
            get
            {
                if (_contentFrame == null)
                {
                    _contentFrame = new FrameLayout(this) { Id = Android.Resource.Id.Content };
                    Window.DecorView = _contentFrame;
                }
                return _contentFrame;
            }
        }

        public Window Window { get; } = new Window();

        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public View CurrentFocus => _contentFrame?.FindFocus();

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public bool IsResumed { get; private set; }

        /// <summary>Shown over the lock screen.</summary>
        public bool IsShownWhenLocked { get; private set; }

        /// <summary>Turns the screen on when it comes to the front.</summary>
        public bool TurnsScreenOn { get; private set; }

        public void SetShowWhenLocked(bool showWhenLocked) => IsShownWhenLocked = showWhenLocked;

        public void SetTurnScreenOn(bool turnScreenOn) => TurnsScreenOn = turnScreenOn;

        /// <summary>Set by the host each time the options menu is shown; null before.</summary>
        public IMenu OptionsMenu { get; private set; }

        public bool IsOptionsMenuInvalid { get; private set; }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public virtual void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null));

        public virtual void SetContentView(View view)
        {
            ContentFrame.RemoveAllViews();
            ContentFrame.AddView(view);
            ContentView = view;
        }

        public T FindViewById<T>(int id) where T : View => ContentFrame.FindViewById<T>(id);

        public View FindViewById(int id) => ContentFrame.FindViewById(id);

        public void RunOnUiThread(Action action) => PlatformHost.RunOnMainThread(action);

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                PlatformHost.RequestFinish(this);
            }
        }

        /// <summary>Asks the host to replace this activity with a new instance of it.</summary>
        public void Recreate() => PlatformHost.Request(new HostRequest(HostRequestKind.RecreateActivity, this, Intent, this));

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public override void StartActivity(Intent intent) => PlatformHost.RequestActivityStart(this, intent, null);

        public void StartActivityForResult(Intent intent, int requestCode) => PlatformHost.RequestActivityStart(this, intent, requestCode);

        public void InvalidateOptionsMenu() => IsOptionsMenuInvalid = true;

        /// <summary>
        /// Every requested permission is reported as Granted on the UI thread, and no prompt is
        /// shown. Android asks the user and may report Denied, so callers' denial paths never run
        /// against this stub.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Android.Content.PM.Permission.Granted)));

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPostResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        protected virtual void OnDestroy() { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnUserInteraction() { }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        public virtual void PerformStart()
        {
            OnStart();
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        public virtual void PerformResume()
        {
            OnResume();
            IsResumed = true;
            OnPostResume();
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        public virtual void PerformPause()
        {
            IsResumed = false;
            OnPause();
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        public virtual void PerformStop()
        {
            OnStop();
            Application.Dispatch(c => c.OnActivityStopped(this));
        }

        public virtual void PerformDestroy()
        {
            OnDestroy();
            IsDestroyed = true;
            Application.Dispatch(c => c.OnActivityDestroyed(this));
        }

        public void PerformNewIntent(Intent intent)
        {
            Intent = intent;
            OnNewIntent(intent);
        }

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>Builds the options menu: the activity's items, then those of what it hosts.</summary>
        public virtual IMenu PerformCreateOptionsMenu()
        {
            var menu = new Menu(this);
            // The return values of OnCreateOptionsMenu and OnPrepareOptionsMenu are ignored here,
            // and the menu is kept either way. On Android, a false return stops the menu from
            // being shown.
            OnCreateOptionsMenu(menu);
            OnPrepareOptionsMenu(menu);
            OptionsMenu = menu;
            IsOptionsMenuInvalid = false;
            return menu;
        }

        public virtual bool PerformOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);

        /// <summary>A touch: the activity hears of the interaction, then the view is clicked.</summary>
        public bool PerformClick(View view)
        {
            OnUserInteraction();
            return view.PerformClick();
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }

        protected Service(IntPtr handle, JniHandleOwnership transfer) { }

        public Application Application => PlatformHost.Application;

        public bool IsForeground { get; private set; }

        public Notification ForegroundNotification { get; private set; }

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public virtual void OnTaskRemoved(Intent rootIntent) { }

        private int _foregroundId;

        public void StartForeground(int id, Notification notification)
        {
            IsForeground = true;
            ForegroundNotification = notification;
            _foregroundId = id;
            PlatformHost.Notifications[id] = notification;
        }

        public void StopForeground(bool removeNotification)
        {
            IsForeground = false;
            if (removeNotification)
            {
                PlatformHost.Notifications.TryRemove(_foregroundId, out _);
            }
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>
        /// This is always false in this stub. Android returns true while the app is being driven by
        /// the monkey test tool.
        /// </summary>
        public static bool IsUserAMonkey => false;

        /// <summary>The device is taken to have 4 GB.</summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            outInfo.TotalMem = 4L * 1024 * 1024 * 1024;
            // Available memory is fixed at half the total, which is 2 GB. Android fills both
            // fields from the device's actual memory state.
            outInfo.AvailMem = outInfo.TotalMem / 2;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; set; }

            public long AvailMem { get; set; }
        }
    }

    /// <summary>A window over the current screen; showing it puts it on the host's list of dialogs.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _isCreated;

        public Dialog(Context context) { Context = context; }

        /// <summary>
        /// This stub ignores the theme resource id, whereas Android applies that theme to the
        /// dialog's window.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }

        public Window Window { get; } = new Window();

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        public string Title { get; private set; }

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public virtual void SetContentView(View view) => Window.DecorView = view;

        public void SetContentView(int layoutResId) => SetContentView(new LayoutInflater(Context).Inflate(layoutResId, null));

        public T FindViewById<T>(int id) where T : View => Window.DecorView?.FindViewById<T>(id);

        public virtual void SetTitle(string title) => Title = title;

        public void SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void Show()
        {
            if (!_isCreated)
            {
                _isCreated = true;
                OnCreate(null);
            }
            bool wasShowing = IsShowing;
            IsShowing = true;
            lock (PlatformHost.ShowingDialogs)
            {
                if (!PlatformHost.ShowingDialogs.Contains(this))
                {
                    PlatformHost.ShowingDialogs.Add(this);
                }
            }
            if (!wasShowing)
            {
                ShowEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Off the screen without being dismissed; Show brings it back.</summary>
        public void Hide()
        {
            lock (PlatformHost.ShowingDialogs)
            {
                PlatformHost.ShowingDialogs.Remove(this);
            }
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Back or a touch outside: cancelled, then dismissed.</summary>
        public virtual void Cancel()
        {
            if (IsShowing)
            {
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
            Dismiss();
        }
    }

    /// <summary>
    /// The builder both alert dialogs share: title, message, a view, items and up to three buttons.
    /// </summary>
    public abstract class AlertDialogBuilderBase<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilderBase<TBuilder, TDialog>
        where TDialog : AlertDialog
    {
        protected AlertDialogBuilderBase(Context context) { Context = context; }

        public Context Context { get; }

        internal AlertDialog.Content Content { get; } = new AlertDialog.Content();

        private TBuilder Self(Action change)
        {
            change();
            return (TBuilder)this;
        }

        public TBuilder SetTitle(string title) => Self(() => Content.Title = title);

        public TBuilder SetTitle(int titleId) => Self(() => Content.Title = Context.GetString(titleId));

        public TBuilder SetMessage(string message) => Self(() => Content.Message = message);

        public TBuilder SetMessage(int messageId) => Self(() => Content.Message = Context.GetString(messageId));

        public TBuilder SetCancelable(bool cancelable) => Self(() => Content.Cancelable = cancelable);

        public TBuilder SetView(View view) => Self(() => Content.View = view);

        public TBuilder SetView(int layoutResId) => Self(() => Content.LayoutResId = layoutResId);

        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Self(() => Content.SetButton(DialogButtonType.Positive, text, handler));

        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Self(() => Content.SetButton(DialogButtonType.Negative, text, handler));

        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Self(() => Content.SetButton(DialogButtonType.Neutral, text, handler));

        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Self(() =>
        {
            Content.Items = items;
            Content.ItemHandler = handler;
        });

        public TBuilder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Self(() => Content.DismissListener = listener);

        public TDialog Create() => CreateDialog();

        protected abstract TDialog CreateDialog();

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1,
    }

    /// <summary>
    /// A dialog laid out as views a host can show and tap: the title, the message, the custom view,
    /// one TextView per item and the buttons (ids -1, -2, -3 as DialogButtonType).
    /// </summary>
    public class AlertDialog : Dialog
    {
        private readonly Content _content;
        private readonly Dictionary<DialogButtonType, Button> _buttons = new Dictionary<DialogButtonType, Button>();

        protected AlertDialog(Context context, Content content) : base(context)
        {
            _content = content;
            SetCancelable(content.Cancelable);
            base.SetTitle(content.Title);
        }

        public override void SetTitle(string title)
        {
            base.SetTitle(title);
            if (Window.DecorView?.FindViewWithTag("title") is TextView titleView)
            {
                titleView.Text = title;
            }
        }

        public Button GetButton(int whichButton) => _buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (!string.IsNullOrEmpty(_content.Title))
            {
                root.AddView(new TextView(Context) { Text = _content.Title, Tag = "title" });
            }
            if (!string.IsNullOrEmpty(_content.Message))
            {
                root.AddView(new TextView(Context) { Text = _content.Message, Id = 16908299 });
            }
            var custom = _content.View ?? (_content.LayoutResId != 0 ? new LayoutInflater(Context).Inflate(_content.LayoutResId, root, false) : null);
            if (custom != null)
            {
                root.AddView(custom);
            }
            if (_content.Items != null)
            {
                for (int i = 0; i < _content.Items.Length; i++)
                {
                    int which = i;
                    var item = new TextView(Context) { Text = _content.Items[i] };
                    item.Click += (s, e) =>
                    {
                        _content.ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
                        Dismiss();
                    };
                    root.AddView(item);
                }
            }
            foreach (var pair in _content.Buttons)
            {
                var type = pair.Key;
                var handler = pair.Value.Value;
                var button = new Button(Context) { Text = pair.Value.Key, Id = (int)type };
                button.Click += (s, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs((int)type));
                    Dismiss();
                };
                _buttons[type] = button;
                root.AddView(button);
            }
            SetContentView(root);
        }

        public override void Dismiss()
        {
            bool wasShowing = IsShowing;
            base.Dismiss();
            if (wasShowing)
            {
                _content.DismissListener?.OnDismiss(this);
            }
        }

        public sealed class Content
        {
            public string Title;
            public string Message;
            public bool Cancelable = true;
            public View View;
            public int LayoutResId;
            public string[] Items;
            public EventHandler<DialogClickEventArgs> ItemHandler;
            public IDialogInterfaceOnDismissListener DismissListener;
            public readonly SortedDictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons =
                new SortedDictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

            public void SetButton(DialogButtonType type, string text, EventHandler<DialogClickEventArgs> handler) =>
                Buttons[type] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        public class Builder : AlertDialogBuilderBase<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }

            protected override AlertDialog CreateDialog() => new AlertDialog(Context, Content);
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4,
    }

    public enum NotificationPriority
    {
        Default = 0,
        High = 1,
        Max = 2,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Lights = 4,
        All = -1,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        /// <summary>
        /// These three setters have empty bodies in this stub, so sound, vibration and badge
        /// settings are dropped. On Android they configure the channel before it is created.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { }

        public void SetVibrationPattern(long[] pattern) { }

        public void SetShowBadge(bool showBadge) { }
    }

    /// <summary>What a posted notification shows and what tapping or clearing it sends.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public string Category { get; set; }

        public string Group { get; set; }

        public int Number { get; set; }

        public PendingIntent ContentIntent { get; set; }

        public PendingIntent DeleteIntent { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                _channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// Notify posts the notification whatever channel id it carries, including one that was
        /// never created. From Android 8.0, a notification whose channel does not exist is not
        /// shown.
        /// </summary>
        public void Notify(int id, Notification notification) => PlatformHost.Notifications[id] = notification;

        public void Cancel(int id) => PlatformHost.Notifications.TryRemove(id, out _);

        public void CancelAll() => PlatformHost.Notifications.Clear();
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 268435456,
        Immutable = 67108864,
        Mutable = 33554432,
    }

    /// <summary>An intent to send later, on the app's behalf: as a broadcast, an activity or a service start.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Activity,
            Broadcast,
            Service,
        }

        private readonly Kind _kind;
        private readonly Context _context;

        private PendingIntent(Kind kind, Context context, int requestCode, Intent intent)
        {
            _kind = kind;
            _context = context;
            RequestCode = requestCode;
            Intent = new Intent(intent);
        }

        public int RequestCode { get; }

        public Intent Intent { get; }

        /// <summary>
        /// The flags argument is ignored, and each call makes a new object. On Android, calls with
        /// an equal intent and request code return the same PendingIntent, and CancelCurrent
        /// replaces it. That is why, on Android, an equivalent PendingIntent built later can cancel
        /// the first.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Activity, context, requestCode, intent);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Broadcast, context, requestCode, intent);

        public void Send() => Send(null, 0, null);

        /// <summary>Sends the intent, with the sender's intent filled in (its action where there is none, its extras).</summary>
        public void Send(Context context, int code, Intent intent)
        {
            var sent = new Intent(Intent);
            if (intent != null)
            {
                sent.FillIn(intent);
            }
            switch (_kind)
            {
                case Kind.Activity:
                    _context.StartActivity(sent);
                    break;
                case Kind.Broadcast:
                    _context.SendBroadcast(sent);
                    break;
                default:
                    _context.StartService(sent);
                    break;
            }
        }

        public void Cancel()
        {
            PlatformHost.Alarms.TryRemove(this, out _);
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        ElapsedRealtimeWakeup = 2,
    }

    /// <summary>Alarms go to the host's list; the host sends each when it is due.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// The alarm type is not stored, so RTC and elapsed-realtime times go into one list without
        /// conversion. Android reads triggerAtMillis against the clock the type names. Alarms here
        /// are keyed by instance, so cancelling with a separately built PendingIntent misses.
        /// Android matches by intent and request code instead.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => PlatformHost.Alarms[operation] = triggerAtMillis;

        public void Cancel(PendingIntent operation) => PlatformHost.Alarms.TryRemove(operation, out _);
    }
}
