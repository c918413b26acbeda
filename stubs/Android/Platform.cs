// Stands in for the Android platform: Android.Util, Android.Text (+ .Format, .Method, .Style), Android.Net
// (+ .Wifi), Android.Nfc (+ .Tech), Android.Media, Android.Provider, Android.Webkit and
// Android.Telephony. The host is taken as a device on Wi-Fi (which the host may turn off), with NFC
// (tags are presented by the host), and no telephony or sound.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1f;

        public float ScaledDensity { get; set; } = 1f;

        public float Xdpi { get; set; } = 160f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class TypedValue : Java.Lang.Object
    {
        public string String { get; set; }

        public int ResourceId { get; set; }

        public float Float { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                default: return value;
            }
        }

        /// <summary>"16dp", "12sp", "3px" or a plain number, in pixels.</summary>
        internal static float ParseDimension(string text, DisplayMetrics metrics)
        {
            var match = Regex.Match(text.Trim(), @"^(-?[0-9.]+)\s*(dp|dip|sp|px)?$");
            if (!match.Success)
            {
                throw new FormatException("Not a dimension: " + text);
            }
            float value = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (match.Groups[2].Value)
            {
                case "dp":
                case "dip":
                    return ApplyDimension(ComplexUnitType.Dip, value, metrics);
                case "sp":
                    return ApplyDimension(ComplexUnitType.Sp, value, metrics);
                default:
                    return value;
            }
        }
    }

    /// <summary>The platform log: lines go to the host's standard error.</summary>
    public static class Log
    {
        private static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            // Always returns 0, where Android's Log methods return the number of bytes written.
            return 0;
        }

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable, ISpanned
    {
        private readonly string _text;
        private readonly List<Tuple<Java.Lang.Object, int, int>> _spans = new List<Tuple<Java.Lang.Object, int, int>>();

        public SpannableStringBuilder(string text) { _text = text ?? string.Empty; }

        public override string ToString() => _text;

        internal void SetSpan(Java.Lang.Object what, int start, int end) => _spans.Add(Tuple.Create(what, start, end));

        /// <summary>The spans of type T that overlap start..end.</summary>
        internal T[] GetSpans<T>(int start, int end) => _spans.Where(s => s.Item2 <= end && s.Item3 >= start).Select(s => s.Item1).OfType<T>().ToArray();
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public string Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

        public IEditable Editable { get; }
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            None = -1,
            End = 3,
        }
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    /// <summary>
    /// HTML as its plain text: tags go, line breaks and paragraphs become new lines, entities are decoded;
    /// a link (a href) becomes a URLSpan over its text.
    /// </summary>
    public static class Html
    {
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var html = Regex.Replace(source ?? string.Empty, @"<\s*(br|/p)\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            var text = new StringBuilder();
            var links = new List<Tuple<string, int, int>>();
            string href = null;
            int at = 0, linkStart = 0;
            foreach (Match tag in Regex.Matches(html, "<[^>]*>"))
            {
                text.Append(WebUtility.HtmlDecode(html.Substring(at, tag.Index - at)));
                at = tag.Index + tag.Length;
                var anchor = Regex.Match(tag.Value, @"^<\s*a\s[^>]*href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                if (anchor.Success)
                {
                    href = WebUtility.HtmlDecode(anchor.Groups[1].Value);
                    linkStart = text.Length;
                }
                else if (href != null && Regex.IsMatch(tag.Value, @"^<\s*/\s*a\s*>", RegexOptions.IgnoreCase))
                {
                    links.Add(Tuple.Create(href, linkStart, text.Length));
                    href = null;
                }
            }
            var spanned = new SpannableStringBuilder(text.Append(WebUtility.HtmlDecode(html.Substring(at))).ToString());
            foreach (var link in links)
            {
                spanned.SetSpan(new Style.URLSpan(link.Item1), link.Item2, link.Item3);
            }
            return spanned;
        }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>The host's culture decides: 24-hour unless its short time pattern has AM/PM.</summary>
        public static bool Is24HourFormat(Context context) => !CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
        bool OnTouchEvent(Android.Widget.TextView widget, ISpanned text, MotionEvent e);
    }

    /// <summary>
    /// A tap on a link in the text opens it when the finger lifts. The stand-in lays out no text, so a
    /// tap lands on the text's first link.
    /// </summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();

        public bool OnTouchEvent(Android.Widget.TextView widget, ISpanned text, MotionEvent e)
        {
            var link = (text as SpannableStringBuilder)?.GetSpans<Style.ClickableSpan>(0, text.ToString().Length).FirstOrDefault();
            if (link != null && e.Action == MotionEventActions.Up)
            {
                link.OnClick(widget);
            }
            return link != null;
        }
    }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(View widget);
    }

    /// <summary>A link: a click opens its address with a VIEW intent.</summary>
    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }

        public string URL { get; }

        public override void OnClick(View widget)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(URL));
            try
            {
                widget.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Android.Util.Log.Warn("URLSpan", "Activity was not found for intent, " + intent);
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) { _text = text; }

        /// <summary>
        /// The text is kept as given, with no parsing and no check for null, where Android's
        /// Uri.parse throws on null.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }

    public enum ConnectivityType
    {
        Wifi = 1,
    }

    public enum TransportType
    {
        Wifi = 1,
    }

    public enum NetworkCallbackFlags
    {
        None = 0,
        IncludeLocationSensitiveInfo = 1,
    }

    public class Network : Java.Lang.Object
    {
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public ConnectivityType Type => ConnectivityType.Wifi;

        public bool IsConnectedOrConnecting => true;

        public bool IsConnected => true;
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasTransport(TransportType transportType) => transportType == TransportType.Wifi;

        public Java.Lang.Object TransportInfo => Android.Net.Wifi.WifiInfo.Host;
    }

    public class NetworkRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddTransportType(TransportType transportType) => this;

            public NetworkRequest Build() => new NetworkRequest();
        }
    }

    /// <summary>The host's network, seen as one Wi-Fi network, connected unless the host turned Wi-Fi off.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>The broadcast sent when the device's network connection changes.</summary>
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        private static readonly Network _network = new Network();

        public Network ActiveNetwork => PlatformHost.IsWifiConnected ? _network : null;

        /// <summary>
        /// Never null and always a connected Wi-Fi network, even when ActiveNetwork is null because
        /// the host turned Wi-Fi off; Android gives null when no network is active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();

        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();

        /// <summary>
        /// The callback hears once, on the main thread, that the network is available, even while
        /// Wi-Fi is off. No later change or loss is ever reported.
        /// </summary>
        public void RegisterNetworkCallback(NetworkRequest request, NetworkCallback networkCallback) =>
            PlatformHost.RunOnMainThread(() =>
            {
                networkCallback.OnAvailable(_network);
                networkCallback.OnCapabilitiesChanged(_network, new NetworkCapabilities());
            });

        public void RequestNetwork(NetworkRequest request, NetworkCallback networkCallback) => RegisterNetworkCallback(request, networkCallback);

        public class NetworkCallback : Java.Lang.Object
        {
            public NetworkCallback() { }

            public NetworkCallback(int flags) { }

            public virtual void OnAvailable(Network network) { }

            public virtual void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities) { }
        }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiMode
    {
        Full = 1,
        FullHighPerf = 3,
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal static WifiInfo Host { get; } = new WifiInfo();

        public string SSID => "\"host\"";

        public string BSSID => "02:00:00:00:00:00";

        public string MacAddress => "02:00:00:00:00:00";

        public int Rssi => -50;

        public int LinkSpeed => 144;

        public int Frequency => 5180;
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo => WifiInfo.Host;

        /// <summary>No scan starts while Wi-Fi is off.</summary>
        public bool StartScan() => PlatformHost.IsWifiConnected;

        public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock();

        public class WifiLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }

            /// <summary>
            /// The lock is not reference counted here: one Release clears IsHeld, where Android's
            /// Wi-Fi locks count acquires by default.
            /// </summary>
            public void Acquire() => IsHeld = true;

            public void Release() => IsHeld = false;
        }
    }
}

namespace Android.Nfc
{
    /// <summary>The device's NFC, on. The host presents tags: to the activity that asked for them while in front, else by intent.</summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        public const string ExtraTag = "android.nfc.extra.TAG";

        private static readonly NfcAdapter _default = new NfcAdapter();

        private NfcAdapter() { }

        public static NfcAdapter GetDefaultAdapter(Context context) => _default;

        public bool IsEnabled => true;

        /// <summary>The activity that has tags sent to it while in front, the intent to send and its filters; null when none.</summary>
        public Activity ForegroundActivity { get; private set; }

        public PendingIntent ForegroundIntent { get; private set; }

        public IntentFilter[] ForegroundFilters { get; private set; }

        /// <summary>
        /// techLists is ignored; only the activity, the intent and the filters are kept.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            ForegroundActivity = activity;
            ForegroundIntent = intent;
            ForegroundFilters = filters;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (ForegroundActivity == activity)
            {
                ForegroundActivity = null;
                ForegroundIntent = null;
                ForegroundFilters = null;
            }
        }
    }

    public sealed class NdefRecord : Java.Lang.Object, IParcelable
    {
        public const short TnfMimeMedia = 2;
        public const short TnfExternalType = 4;

        private readonly byte[] _type;
        private readonly byte[] _payload;

        /// <summary>
        /// No check is made of tnf, type, id or payload, and the id is dropped, where Android's
        /// constructor throws on an invalid combination.
        /// </summary>
        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            _type = type ?? new byte[0];
            _payload = payload ?? new byte[0];
        }

        public short Tnf { get; }

        public byte[] GetPayload() => _payload;

        /// <summary>The MIME type of a MIME media record, else null.</summary>
        public string ToMimeType() => Tnf == TnfMimeMedia ? System.Text.Encoding.ASCII.GetString(_type) : null;

        /// <summary>
        /// Counts a 6-byte header for every record. Android counts 3 bytes for a short record with
        /// no id, and more for an id or for a payload over 255 bytes.
        /// </summary>
        internal int ByteLength => 6 + _type.Length + _payload.Length;

        public static NdefRecord CreateApplicationRecord(string packageName) =>
            new NdefRecord(TnfExternalType, System.Text.Encoding.ASCII.GetBytes("android.com:pkg"), null, System.Text.Encoding.ASCII.GetBytes(packageName));

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteValue(this);
    }

    public sealed class NdefMessage : Java.Lang.Object, IParcelable
    {
        private readonly NdefRecord[] _records;

        public NdefMessage(NdefRecord[] records) { _records = records; }

        public NdefRecord[] GetRecords() => _records;

        public int ByteArrayLength
        {
            get
            {
                int length = 0;
                foreach (var record in _records)
                {
                    length += record.ByteLength;
                }
                return length;
            }
        }

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteValue(this);
    }

    /// <summary>A tag the host puts near the device: NDEF-formatted or not, writable or not.</summary>
    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        public Tag(bool isNdef, bool isWritable, int maxSize)
        {
            IsNdef = isNdef;
            IsWritable = isWritable;
            MaxSize = maxSize;
        }

        public bool IsNdef { get; internal set; }

        public bool IsWritable { get; }

        public int MaxSize { get; }

        public NdefMessage Message { get; internal set; }

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteValue(this);
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        private readonly Tag _tag;

        private Ndef(Tag tag) { _tag = tag; }

        public static Ndef Get(Tag tag) => tag != null && tag.IsNdef ? new Ndef(tag) : null;

        public int MaxSize => _tag.MaxSize;

        public bool IsWritable => _tag.IsWritable;

        public void Connect() { }

        /// <summary>
        /// The message is stored whatever its size, the tag's IsWritable or a missing Connect. On
        /// Android an unconnected Ndef throws, and a write to a read-only tag or of an oversized
        /// message fails.
        /// </summary>
        public void WriteNdefMessage(NdefMessage message) => _tag.Message = message;

        public void Close() { }
    }

    public sealed class NdefFormatable : Java.Lang.Object
    {
        private readonly Tag _tag;

        private NdefFormatable(Tag tag) { _tag = tag; }

        public static NdefFormatable Get(Tag tag) => tag != null && !tag.IsNdef ? new NdefFormatable(tag) : null;

        public void Connect() { }

        public void Format(NdefMessage firstMessage)
        {
            _tag.IsNdef = true;
            _tag.Message = firstMessage;
        }

        public void Close() { }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Ring = 2,
        Alarm = 4,
        Notification = 5,
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        None = 0,
        ShowUi = 1,
    }

    public enum Mode
    {
        Normal = 0,
        Ringtone = 1,
        InCall = 2,
        InCommunication = 3,
    }

    /// <summary>Stream volumes, kept as set; every stream starts at 5 of 7. No call is ever in progress.</summary>
    public class AudioManager : Java.Lang.Object
    {
        public Mode Mode { get; set; } = Mode.Normal;

        private readonly Dictionary<Stream, int> _volumes = new Dictionary<Stream, int>();

        public int GetStreamVolume(Stream streamType)
        {
            lock (_volumes)
            {
                return _volumes.TryGetValue(streamType, out var volume) ? volume : 5;
            }
        }

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            lock (_volumes)
            {
                // Every stream is clamped to 0 through 7, where Android clamps to each stream's
                // own maximum volume.
                _volumes[streamType] = Math.Max(0, Math.Min(7, index));
            }
            // A volume is a system setting: its observers hear of the change.
            ContentResolver.Instance.NotifyChange(Android.Provider.Settings.System.ContentUri, null);
        }
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetLegacyStreamType(Stream streamType) => this;

            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>The host plays no sound: a started source completes at once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private bool _hasSource;

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public event EventHandler<ErrorEventArgs> Error;

        public bool IsPlaying { get; private set; }

        public bool Looping { get; set; }

        public void SetWakeMode(Context context, WakeLockFlags mode) { }

        public void SetAudioAttributes(AudioAttributes attributes) { }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => _hasSource = fd != null;

        public void Prepare()
        {
            if (!_hasSource)
            {
                throw new Java.Lang.IllegalStateException("No data source");
            }
        }

        public void PrepareAsync()
        {
            if (!_hasSource)
            {
                throw new Java.Lang.IllegalStateException("No data source");
            }
            PlatformHost.RunOnMainThread(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Works without a prior Prepare, where Android's player reports an error. The completion
        /// is posted with zero delay, so it runs after Start returns, and a Stop or Reset before
        /// then keeps it from firing. The Error event is never raised.
        /// </summary>
        public void Start()
        {
            IsPlaying = true;
            if (!Looping)
            {
                PlatformHost.PostDelayed(() =>
                {
                    if (IsPlaying)
                    {
                        IsPlaying = false;
                        Completion?.Invoke(this, EventArgs.Empty);
                    }
                }, 0);
            }
        }

        public void Stop() => IsPlaying = false;

        public void Reset()
        {
            IsPlaying = false;
            _hasSource = false;
        }

        public void Release() => Reset();

        public class ErrorEventArgs : EventArgs
        {
            public MediaError What { get; set; }

            public int Extra { get; set; }

            public bool Handled { get; set; }
        }
    }

    public enum MediaError
    {
        Unknown = 1,
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";

        /// <summary>
        /// Always true, so the overlay permission is never lacking.
        /// </summary>
        public static bool CanDrawOverlays(Context context) => true;

        public static class System
        {
            /// <summary>The device's system settings, the stream volumes among them.</summary>
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://settings/system");
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's id: the host's machine name, as hex.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                // Two hex digits per UTF-8 byte of the machine name, so the length follows the
                // name, where Android's id is a 64-bit value in hex.
                var id = new global::System.Text.StringBuilder();
                foreach (var b in global::System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))
                {
                    id.Append(b.ToString("x2"));
                }
                return id.ToString();
            }
        }
    }
}

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public string Url { get; private set; }

        /// <summary>
        /// Only the address is recorded; nothing is loaded, and no page or client callback follows.
        /// </summary>
        public void LoadUrl(string url) => Url = url;

        public virtual void ClearCache(bool includeDiskFiles) { }
    }
}

namespace Android.Telephony
{
    /// <summary>The host has no telephone line.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public string Line1Number => string.Empty;
    }
}
