// Stands in for the Android platform: Android.OS (bundles, parcels, binders, handlers, build info,
// power and vibration).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public enum ParcelableWriteFlags
    {
        None = 0,
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);

        Java.Lang.Object[] NewArray(int size);
    }

    /// <summary>Keyed values carried by intents, fragments and saved state.</summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                PutAll(other);
            }
        }

        public static IParcelableCreator Creator { get; } = new BundleCreator();

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public bool IsEmpty => _values.Count == 0;

        public int Size() => _values.Count;

        public void Remove(string key) => _values.Remove(key);

        public void Clear() => _values.Clear();

        public void PutAll(Bundle other)
        {
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Any value that is not a Java object, such as an int from PutInt, comes back as a Java
        /// string of its text. Android gives the boxed value instead, a java.lang.Integer for an
        /// int.
        /// </summary>
        public Java.Lang.Object Get(string key) => _values.TryGetValue(key, out var value) ? value as Java.Lang.Object ?? (value == null ? null : new Java.Lang.String(value.ToString())) : null;

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => Read<string>(key, null);

        public string GetString(string key, string defaultValue) => Read(key, defaultValue);

        public void PutInt(string key, int value) => _values[key] = value;

        public int GetInt(string key) => Read(key, 0);

        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);

        public void PutLong(string key, long value) => _values[key] = value;

        public long GetLong(string key) => Read(key, 0L);

        public long GetLong(string key, long defaultValue) => Read(key, defaultValue);

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public bool GetBoolean(string key) => Read(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);

        public void PutByteArray(string key, byte[] value) => _values[key] = value;

        public byte[] GetByteArray(string key) => Read<byte[]>(key, null);

        internal void Put(string key, object value) => _values[key] = value;

        internal T Read<T>(string key, T defaultValue) => _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteValue(new Dictionary<string, object>(_values));

        public void ReadFromParcel(Parcel source)
        {
            _values.Clear();
            foreach (var pair in (Dictionary<string, object>)source.ReadValue())
            {
                _values[pair.Key] = pair.Value;
            }
        }

        private sealed class BundleCreator : Java.Lang.Object, IParcelableCreator
        {
            public Java.Lang.Object CreateFromParcel(Parcel source)
            {
                var bundle = new Bundle();
                bundle.ReadFromParcel(source);
                return bundle;
            }

            public Java.Lang.Object[] NewArray(int size) => new Bundle[size];
        }
    }

    /// <summary>A sequence of values written in order and read back in the same order.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        private const int NoException = 0;
        private readonly List<object> _values = new List<object>();
        private int _readPosition;

        private Parcel() { }

        public static Parcel Obtain() => new Parcel();

        public void Recycle()
        {
            _values.Clear();
            _readPosition = 0;
        }

        /// <summary>
        /// Positions count values, not bytes, so only position 0 means the same as on Android.
        /// </summary>
        public void SetDataPosition(int position) => _readPosition = position;

        internal void WriteValue(object value) => _values.Add(value);

        internal object ReadValue()
        {
            if (_readPosition >= _values.Count)
            {
                // Reading past the end throws here, where an Android parcel gives zero or null.
                throw new Java.Lang.RuntimeException("Parcel read past its end");
            }
            return _values[_readPosition++];
        }

        public void WriteInterfaceToken(string descriptor) => WriteValue(descriptor);

        public void EnforceInterface(string descriptor)
        {
            var token = ReadValue() as string;
            if (token != descriptor)
            {
                throw new Java.Lang.SecurityException("Binder invocation to an incorrect interface");
            }
        }

        public void WriteNoException() => WriteValue(NoException);

        public void ReadException()
        {
            if ((int)ReadValue() != NoException)
            {
                throw new Java.Lang.RuntimeException((string)ReadValue());
            }
        }

        public void WriteInt(int value) => WriteValue(value);

        /// <summary>
        /// A read casts the stored object, so reading a type other than the one written throws
        /// InvalidCastException, where Android reinterprets the bytes.
        /// </summary>
        public int ReadInt() => (int)ReadValue();

        public void WriteLong(long value) => WriteValue(value);

        public long ReadLong() => (long)ReadValue();

        public void WriteString(string value) => WriteValue(value);

        public string ReadString() => (string)ReadValue();

        public void WriteStringList(IList<string> value) => WriteValue(value == null ? null : new List<string>(value));

        public IList<string> CreateStringArrayList()
        {
            var list = (List<string>)ReadValue();
            return list == null ? null : new List<string>(list);
        }

        public void WriteMap(IDictionary value)
        {
            if (value == null)
            {
                WriteValue(null);
                return;
            }
            var copy = new JavaDictionary();
            foreach (DictionaryEntry entry in value)
            {
                copy[entry.Key] = entry.Value;
            }
            WriteValue(copy);
        }

        public IDictionary ReadHashMap(Java.Lang.ClassLoader loader)
        {
            var map = (JavaDictionary)ReadValue();
            if (map == null)
            {
                return null;
            }
            var copy = new JavaDictionary();
            foreach (DictionaryEntry entry in map)
            {
                copy[entry.Key] = entry.Value;
            }
            return copy;
        }

        public void ReadMap(IDictionary outVal, Java.Lang.ClassLoader loader)
        {
            var map = (JavaDictionary)ReadValue();
            if (map == null)
            {
                return;
            }
            foreach (DictionaryEntry entry in map)
            {
                outVal[entry.Key] = entry.Value;
            }
        }

        public void WriteStrongBinder(IBinder value) => WriteValue(value);

        public IBinder ReadStrongBinder() => (IBinder)ReadValue();
    }

    public interface IInterface : IJavaObject
    {
        IBinder AsBinder();
    }

    public interface IBinder : IJavaObject
    {
        IInterface QueryLocalInterface(string descriptor);

        bool Transact(int code, Parcel data, Parcel reply, TransactionFlags flags);
    }

    [Flags]
    public enum TransactionFlags
    {
        None = 0,
    }

    /// <summary>A binder in this process: a transaction is handed straight to OnTransact.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        public const int InterfaceTransaction = 1598968902;

        private IInterface _owner;
        private string _descriptor;

        public void AttachInterface(IInterface owner, string descriptor)
        {
            _owner = owner;
            _descriptor = descriptor;
        }

        public IInterface QueryLocalInterface(string descriptor) => descriptor == _descriptor ? _owner : null;

        public bool Transact(int code, Parcel data, Parcel reply, TransactionFlags flags)
        {
            data.SetDataPosition(0);
            bool handled = OnTransact(code, data, reply, (int)flags);
            reply?.SetDataPosition(0);
            return handled;
        }

        /// <summary>
        /// Every code is refused, InterfaceTransaction too, where Android's Binder answers that
        /// code by writing its descriptor.
        /// </summary>
        protected virtual bool OnTransact(int code, Parcel data, Parcel reply, int flags) => false;
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        P = 28,
        R = 30,
        S = 31,
    }

    public static class Build
    {
        public static string Model { get; } = "Host";

        public static class VERSION
        {
            /// <summary>The platform level this stand-in answers for.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }

        public static class VERSION_CODES
        {
            public const int M = 23;
            public const int S = 31;
        }
    }

    /// <summary>The main thread's loop: posted work goes to the host's main-thread poster.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        private Looper() { }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => PlatformHost.IsMainThread;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }

        /// <summary>
        /// The looper is ignored: every post goes to the host's main thread.
        /// </summary>
        public Handler(Looper looper) { }

        public bool Post(Action action)
        {
            PlatformHost.RunOnMainThread(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            PlatformHost.PostDelayed(action, delayMillis);
            return true;
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        Full = 26,
        AcquireCausesWakeup = 268435456,
        OnAfterRelease = 536870912,
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public bool IsIgnoringBatteryOptimizations(string packageName) => true;

        public sealed class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }

            /// <summary>
            /// Ignored: one Release always clears IsHeld, where Android wake locks are reference
            /// counted by default and need one release per acquire.
            /// </summary>
            public void SetReferenceCounted(bool value) { }

            public void Acquire() => IsHeld = true;

            /// <summary>
            /// The timeout is ignored and the lock stays held until Release.
            /// </summary>
            public void Acquire(long timeout) => IsHeld = true;

            public void Release() => IsHeld = false;
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) { }

        public void Vibrate(VibrationEffect effect) { }

        public void Cancel() { }
    }

    public sealed class VibratorManager : Java.Lang.Object
    {
        public Vibrator DefaultVibrator { get; } = new Vibrator();
    }

    public sealed class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        private VibrationEffect() { }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect();
    }
}
