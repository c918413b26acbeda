// Stands in for the Android platform: Android.Content (contexts, intents, receivers, shared
// preferences, dialogs' interface), Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    /// <summary>
    /// What code running on the platform reaches: services, resources, files, preferences, and the
    /// requests (activity and service starts) the host carries out.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string RestrictionsService = "restrictions";
        public const string TelephonyService = "phone";
        public const string VibratorManagerService = "vibrator_manager";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";

        public virtual Context ApplicationContext => Application.Context;

        public virtual Resources Resources => Resources.System;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual string PackageName => PlatformHost.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Resources.Theme Theme => new Resources.Theme();

        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Java.IO.File FilesDir => PlatformHost.GetDirectory("files");

        public virtual Java.IO.File CacheDir => PlatformHost.GetDirectory("cache");

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public virtual Java.IO.File GetFileStreamPath(string name) => new Java.IO.File(FilesDir, name);

        public virtual Java.Lang.Object GetSystemService(string name) => PlatformHost.GetSystemService(name);

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual void StartActivity(Intent intent) => PlatformHost.RequestActivityStart(this, intent, null);

        public virtual ComponentName StartService(Intent service)
        {
            PlatformHost.RequestServiceStart(this, service);
            return service.Component;
        }

        /// <summary>
        /// This stub only starts the service. Android also requires the started service to call
        /// StartForeground within a few seconds, and otherwise stops it with an error.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

        /// <summary>
        /// This stub always returns true. Android returns true only when a matching service was
        /// running and is now stopped, and false otherwise.
        /// </summary>
        public virtual bool StopService(Intent service)
        {
            PlatformHost.RequestServiceStop(this, service);
            return true;
        }

        public virtual void SendBroadcast(Intent intent) => BroadcastRegistry.Global.Send(this, intent);

        /// <summary>
        /// This stub always returns null. Android returns the current sticky intent that matches
        /// the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            BroadcastRegistry.Global.Register(receiver, filter);
            return null;
        }

        /// <summary>
        /// This stub ignores a receiver that was never registered. Android throws
        /// IllegalArgumentException for it.
        /// </summary>
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => BroadcastRegistry.Global.Unregister(receiver);

        /// <summary>
        /// Every permission is reported as granted in this stub. Android returns Denied for a
        /// runtime permission that the user has not granted.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>No other app's service is installed on the host, so nothing binds.</summary>
        public virtual bool BindService(Intent service, IServiceConnection connection, Bind flags) => false;

        /// <summary>
        /// This stub does nothing for any connection. Android throws IllegalArgumentException when
        /// the connection is not bound.
        /// </summary>
        public virtual void UnbindService(IServiceConnection connection) { }
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }

        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public Context BaseContext { get; protected set; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        /// <summary>The component's class, as the host loads it (Type.GetType).</summary>
        public ComponentName(Context context, Type type) : this(context?.PackageName ?? PlatformHost.PackageName, type.AssemblyQualifiedName) { }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        BroughtToFront = 4194304,
        ClearTask = 32768,
        ClearTop = 67108864,
        FromBackground = 4,
        NewTask = 268435456,
        ResetTaskIfNeeded = 2097152,
        SingleTop = 536870912,
    }

    /// <summary>An action or a component, with data, flags and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        private Bundle _extras;

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }

        public Intent(Context packageContext, System.Type type) { Component = new ComponentName(packageContext, type); }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Component = other.Component;
            Package = other.Package;
            Flags = other.Flags;
            Categories = new List<string>(other.Categories);
            if (other._extras != null)
            {
                _extras = new Bundle(other._extras);
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        /// <summary>The MIME type of the data.</summary>
        public string Type { get; private set; }

        public ComponentName Component { get; private set; }

        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ICollection<string> Categories { get; private set; } = new List<string>();

        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        private Intent Put(string name, object value)
        {
            (_extras ?? (_extras = new Bundle())).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, byte[] value) => Put(name, value);

        public Intent PutExtra(string name, Bundle value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);

        /// <summary>What a sender adds to a pending intent: the action where it has none, and the extras.</summary>
        internal void FillIn(Intent other)
        {
            Action = Action ?? other.Action;
            if (other._extras != null)
            {
                (_extras ?? (_extras = new Bundle())).PutAll(other._extras);
            }
        }

        public string GetStringExtra(string name) => _extras?.Read<string>(name, null);

        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.Read(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.Read(name, defaultValue);

        public byte[] GetByteArrayExtra(string name) => _extras?.Read<byte[]>(name, null);

        public Java.Lang.Object GetParcelableExtra(string name) => _extras?.Read<Java.Lang.Object>(name, null);

        public IParcelable[] GetParcelableArrayExtra(string name) => _extras?.Read<IParcelable[]>(name, null);
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();
        private readonly List<string> _categories = new List<string>();
        private readonly List<string> _schemes = new List<string>();
        private readonly List<string> _hosts = new List<string>();
        private readonly List<string> _types = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) { AddAction(action); }

        public void AddAction(string action) => _actions.Add(action);

        public void AddCategory(string category) => _categories.Add(category);

        public void AddDataScheme(string scheme) => _schemes.Add(scheme);

        /// <summary>
        /// The port is ignored here, so a filter with an authority matches any port. Android also
        /// compares the port when one is given.
        /// </summary>
        public void AddDataAuthority(string host, string port) => _hosts.Add(host);

        public void AddDataType(string type) => _types.Add(type);

        public bool HasAction(string action) => _actions.Contains(action);

        /// <summary>
        /// As Android matches: the action is one of the filter's, each category of the intent is one of
        /// the filter's (an activity start asks for DEFAULT too), the type is one of the filter's, and the
        /// data's scheme and host are among the filter's, or there is no data when the filter names no scheme.
        /// </summary>
        internal bool Matches(Intent intent, bool isActivity)
        {
            if (!HasAction(intent.Action) || intent.Categories.Concat(isActivity ? new[] { Intent.CategoryDefault } : new string[0]).Any(c => !_categories.Contains(c)))
            {
                return false;
            }
            if ((_types.Count > 0 || intent.Type != null) && !_types.Contains(intent.Type))
            {
                return false;
            }
            if (_schemes.Count == 0)
            {
                return intent.Data == null;
            }
            return Uri.TryCreate(intent.DataString, UriKind.Absolute, out var uri) && _schemes.Contains(uri.Scheme) && (_hosts.Count == 0 || _hosts.Contains(uri.Host));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }

        protected BroadcastReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>
    /// Receivers registered by filter; a sent intent reaches each whose filter has its action, and the
    /// manifest's receivers that it names or whose filter it matches (a new instance each time).
    /// </summary>
    internal sealed class BroadcastRegistry
    {
        private readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public static BroadcastRegistry Global { get; } = new BroadcastRegistry();

        public BroadcastRegistry() { }

        public void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        public void Unregister(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(pair => pair.Key == receiver);
            }
        }

        public bool Send(Context context, Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (_receivers)
            {
                // Registered receivers are chosen by action alone, so categories, types and data
                // in their filters are not checked. Android matches a dynamically registered
                // receiver's whole filter against the intent.
                matching = _receivers.Where(pair => intent.Component == null && pair.Value.HasAction(intent.Action)).Select(pair => pair.Key).Distinct().ToList();
            }
            // Manifest receivers here get every implicit broadcast that matches. Android 8 and
            // later no longer deliver most implicit broadcasts to manifest-declared receivers,
            // with a few exempt actions.
            matching.AddRange(PlatformHost.ManifestReceivers
                .Where(pair => intent.Component != null ? pair.Key.ClassName == intent.Component.ClassName : pair.Value.Matches(intent, false))
                .Select(pair => pair.Key.ClassName).Distinct().Select(name => (BroadcastReceiver)Activator.CreateInstance(Type.GetType(name, true))));
            foreach (var receiver in matching)
            {
                PlatformHost.RunOnMainThread(() => receiver.OnReceive(context, intent));
            }
            return matching.Count > 0;
        }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();

        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);

        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>Preferences kept in memory for the life of the process, one set per name.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> _byName = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public static SharedPreferences Get(string name)
        {
            lock (_byName)
            {
                if (!_byName.TryGetValue(name, out var prefs))
                {
                    prefs = new SharedPreferences();
                    _byName[name] = prefs;
                }
                return prefs;
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        private T Read<T>(string key, T defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) && value is T typed ? typed : defValue;
            }
        }

        public string GetString(string key, string defValue) => Read(key, defValue);

        public int GetInt(string key, int defValue) => Read(key, defValue);

        public long GetLong(string key, long defValue) => Read(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        private void Apply(Dictionary<string, object> changes, bool clear)
        {
            var changedKeys = new List<string>();
            lock (_values)
            {
                if (clear)
                {
                    // As on the device (Android 11 on), a clear is reported once with a null key, not per key.
                    changedKeys.Add(null);
                    _values.Clear();
                }
                foreach (var change in changes)
                {
                    // As on the device, a key is reported only when its value changes.
                    if (_values.TryGetValue(change.Key, out var old) ? Equals(old, change.Value) : change.Value == null)
                    {
                        continue;
                    }
                    if (change.Value == null)
                    {
                        _values.Remove(change.Key);
                    }
                    else
                    {
                        _values[change.Key] = change.Value;
                    }
                    changedKeys.Add(change.Key);
                }
            }
            List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners;
            lock (_listeners)
            {
                listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>(_listeners);
            }
            foreach (var key in changedKeys.Distinct())
            {
                foreach (var listener in listeners)
                {
                    // Listeners are called synchronously on the thread that commits, after the
                    // lock is released. Android delivers these callbacks on the main thread.
                    listener.OnSharedPreferenceChanged(this, key);
                }
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private bool _clear;

            public Editor(SharedPreferences owner) { _owner = owner; }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                _owner.Apply(new Dictionary<string, object>(_changes), _clear);
                _changes.Clear();
                _clear = false;
                return true;
            }

            /// <summary>
            /// Apply here does exactly what Commit does, synchronously. Android's apply updates
            /// memory at once but writes to disk in the background, and reports no result.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        private readonly List<KeyValuePair<string, Android.Database.ContentObserver>> _observers = new List<KeyValuePair<string, Android.Database.ContentObserver>>();

        internal static ContentResolver Instance { get; } = new ContentResolver();

        /// <summary>
        /// notifyForDescendants is ignored: any change at or under the registered uri's string
        /// prefix notifies the observer. Android notifies an observer registered with false only
        /// for changes to exactly that uri.
        /// </summary>
        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, Android.Database.ContentObserver observer)
        {
            lock (_observers)
            {
                _observers.Add(new KeyValuePair<string, Android.Database.ContentObserver>(uri.ToString(), observer));
            }
        }

        public void UnregisterContentObserver(Android.Database.ContentObserver observer)
        {
            lock (_observers)
            {
                _observers.RemoveAll(pair => pair.Value == observer);
            }
        }

        /// <summary>Tells the observers of that content, or of content under it, that it changed.</summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
            List<Android.Database.ContentObserver> matching;
            lock (_observers)
            {
                matching = _observers.Where(pair => uri.ToString().StartsWith(pair.Key, StringComparison.Ordinal)).Select(pair => pair.Value).ToList();
            }
            foreach (var contentObserver in matching)
            {
                // Observers run synchronously on the notifying thread. Android delivers the change
                // through the observer's handler when it has one.
                contentObserver.DispatchChange(contentObserver == observer);
            }
        }
    }

    public sealed class RestrictionsManager : Java.Lang.Object
    {
        /// <summary>What device management set for this app (the host sets them).</summary>
        public Bundle ApplicationRestrictions => new Bundle(PlatformHost.ApplicationRestrictions);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public long LongVersionCode { get; set; }
    }

    /// <summary>Only this app is installed on the host: every other package is absent.</summary>
    public sealed class PackageManager : Java.Lang.Object
    {
        internal static PackageManager Instance { get; } = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == PlatformHost.PackageName)
            {
                // The version code is always 1 in this stub. Android reports the version code from
                // the installed package.
                return new PackageInfo { PackageName = packageName, VersionName = PlatformHost.VersionName, LongVersionCode = 1 };
            }
            throw new NameNotFoundException(packageName);
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

        /// <summary>
        /// Every feature is reported as absent in this stub. Android returns true for the features
        /// the device declares.
        /// </summary>
        public bool HasSystemFeature(string featureName) => false;

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        /// <summary>A phone's screen: 360 dp on its narrow side.</summary>
        public int SmallestScreenWidthDp { get; set; } = 360;
    }

    /// <summary>Resource values and files, answered by the host that reads the app's resource files.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        private static string Value(int id)
        {
            var value = PlatformHost.Resources?.GetValue(id);
            if (value == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return value;
        }

        public string GetString(int id) => Value(id);

        public int GetInteger(int id) => int.Parse(Value(id), global::System.Globalization.CultureInfo.InvariantCulture);

        public bool GetBoolean(int id) => bool.Parse(Value(id));

        public float GetDimension(int id) => TypedValue.ParseDimension(Value(id), DisplayMetrics);

        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        public int GetColor(int id, Theme theme) => Android.Graphics.Color.ParseColor(Value(id)).ToArgb();

        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.Drawable { ResourceId = id };

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => GetDrawable(id, null);

        public void GetValue(int id, TypedValue outValue, bool resolveRefs)
        {
            outValue.String = Value(id);
            float number;
            if (float.TryParse(outValue.String, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                outValue.Float = number;
            }
        }

        public AssetFileDescriptor OpenRawResourceFd(int id)
        {
            var stream = PlatformHost.Resources?.OpenRaw(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return new AssetFileDescriptor(stream);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
            /// <summary>Themes are not read here: no attribute resolves.</summary>
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs) => false;
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static AssetManager Instance { get; } = new AssetManager();

        public Stream Open(string fileName)
        {
            return PlatformHost.Resources?.OpenAsset(fileName) ?? throw new Java.IO.IOException(fileName);
        }

        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(Open(fileName));
    }

    /// <summary>A whole file or stream handed out by resources or assets.</summary>
    public class AssetFileDescriptor : Java.Lang.Object
    {
        public AssetFileDescriptor(Stream stream)
        {
            FileDescriptor = new Java.IO.FileDescriptor(stream);
            DeclaredLength = stream.CanSeek ? stream.Length : -1;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset => 0;

        public long DeclaredLength { get; }

        public long Length => DeclaredLength;

        public void Close() => FileDescriptor.Dispose();

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
