/*
 * Static helpers for device features: waking the screen, playing a raw sound or vibrating, hiding
 * the soft keyboard, checking Wi-Fi and sizing dialogs. Most methods choose between an older and a
 * newer platform API by comparing Build.VERSION.SdkInt with a version code, and suppress analyzer
 * warnings on the older path. The sound, vibrator and Wi-Fi helpers fetch system services from the
 * application context instead of taking a Context argument. PlaySound falls back to GetVibrator
 * and VibrateEx when vibration is requested and the chosen stream is muted.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Environment = System.Environment;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
using AndroidUriParser = Android.Net.Uri;
using Android.Util;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Fragment.App;
using Math = System.Math;
using Plugin.CurrentActivity;
using System;
using System.Net;
using Android.Content.Res;
using Android.Views.Animations;
using Android.Net;
using Android.Net.Wifi;
using Zentevik.Platform.Android;

namespace Zentevik.Platform.Android
{
    public static class DeviceHelper
    {
        /// <summary>
        /// Tag given to the wake lock so it can be identified.
        /// </summary>
        private const string Name = "Zentevik.Platform.Android.DeviceHelper";
        /// <summary>
        /// Both durations are in milliseconds: the wake lock lasts 10 s and a vibration lasts 3 s
        /// by default.
        /// </summary>
        private const int TurnOnDeviceDuration = 10000;
        private const int DefaultVibrationDuration = 3000;
        public static void TurnOnScreen(Context context, int duration = TurnOnDeviceDuration)
        {
            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);

            var wakeLock = powerManager.NewWakeLock(
                WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, Name);

            // With reference counting off, a single release frees the lock. The lock object is not
            // stored anywhere, so it ends only when the timeout passed to Acquire runs out.
            wakeLock.SetReferenceCounted(false);
            wakeLock.Acquire(duration);
        }


        public static void PlaySound(int rawSoundId, Stream stream, bool vibrate = false, int vibrateDuration = DefaultVibrationDuration)
        {
            var context = global::Android.App.Application.Context;

            var audioManager = (AudioManager)context.GetSystemService(Context.AudioService);
            // Vibration replaces the sound only when vibrate is true and the stream's current
            // volume is zero. In every other case the sound is played, including on a muted stream
            // when vibrate is false.
            if (vibrate && audioManager.GetStreamVolume(stream) == 0)
            {
                GetVibrator().VibrateEx(vibrateDuration);
            }
            else
            {
#pragma warning disable CA1416
                // The descriptor gives the file, offset and length of the raw resource. It is
                // disposed once Prepare and Start have returned.
                using (var assetFileDescriptor = context.Resources.OpenRawResourceFd(rawSoundId))
                {
                    var mediaPlayer = new MediaPlayer();
                    var audioAttributes = new AudioAttributes.Builder();
                    // Setting the legacy stream type ties playback to that stream's volume, which
                    // is the same volume checked above.
                    audioAttributes.SetLegacyStreamType(stream);
                    mediaPlayer.SetAudioAttributes(audioAttributes.Build());
                    mediaPlayer.SetDataSource(assetFileDescriptor.FileDescriptor, assetFileDescriptor.StartOffset, assetFileDescriptor.DeclaredLength);
                    // The player is released and disposed when the sound ends. No other reference
                    // to it is kept after this method returns.
                    mediaPlayer.Completion += (sender, args) => { mediaPlayer.Release(); mediaPlayer.Dispose(); };
                    mediaPlayer.Prepare();
                    mediaPlayer.Start();
                }
#pragma warning restore CA1416
            }
        }

        /// <summary>
        /// Deprecated vibrator in newer Android versions. Should change when minimal support is Build.VERSION_CODES.S and .R
        /// </summary>
        public static Vibrator GetVibrator()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S) //Build.VERSION_CODES.S is 31
            {
                VibratorManager vibratorManager = (VibratorManager)global::Android.App.Application.Context.GetSystemService(Context.VibratorManagerService);
                return vibratorManager.DefaultVibrator;
            }
            else
            {
                return (Vibrator)global::Android.App.Application.Context.GetSystemService(Context.VibratorService);
            }
        }

        public static void VibrateEx(this Vibrator vibrator, int duration)
        {
            if (duration > 0)
            {
                // Up to API 25 (NMr1) the plain duration overload is used; later versions use a
                // one-shot effect at default amplitude. A zero or negative duration does nothing.
                if (Build.VERSION.SdkInt <= BuildVersionCodes.NMr1)
                {
                    vibrator.Vibrate(duration);
                }
                else
                {
                    vibrator.Vibrate(VibrationEffect.CreateOneShot(duration, VibrationEffect.DefaultAmplitude));
                }
            }
        }

        public static void HideKeyboard(Activity context)
        {
            if (context.CurrentFocus != null)
            {
                var inputMethodManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(context.CurrentFocus.WindowToken, 0);
            }
        }

        /// <summary>
        /// Returns true only when the active network uses Wi-Fi. On API 23 and lower a network that
        /// is still connecting also counts. A null NetworkInfo or capabilities result gives false.
        /// </summary>
        public static bool IsWifiAvailable(ConnectivityManager connectivityManager)
        {
            if (Build.VERSION.SdkInt <= BuildVersionCodes.M) // Build.VERSION_CODES.M is 23
            {
#pragma warning disable CA1416 // needs to be present till minimal required Android version matches
                NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
                return networkInfo != null && networkInfo.Type == ConnectivityType.Wifi && networkInfo.IsConnectedOrConnecting;
#pragma warning restore CA1416
            }
            else
            {
                NetworkCapabilities capabilities = connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork);
                return capabilities != null && capabilities.HasTransport(TransportType.Wifi);
            }
        }

        /// <summary>
        /// Reads the connection info through the older WifiManager property, which is marked
        /// obsolete for newer targets.
        /// </summary>
        public static WifiInfo GetDeprecatedWifiInfo()
        {
            WifiManager wifiManager = (WifiManager)global::Android.App.Application.Context.GetSystemService(Context.WifiService);
#pragma warning disable CA1422
            return wifiManager.ConnectionInfo;
#pragma warning restore CA1422
        }

        public static bool StartScanEx(this WifiManager wifiManager)
        {
            return wifiManager.StartScanEx(out _);
        }

        /// <summary>
        /// Any exception from StartScan is caught and handed back through ex, with false as the
        /// result. The overload without ex discards the exception.
        /// </summary>
        public static bool StartScanEx(this WifiManager wifiManager, out Exception ex)
        {
            ex = null;
            try
            {
                return wifiManager.StartScan();
            }
            catch (Exception e)
            {
                ex = e;
                return false;
            }
        }

        public static int GetDialogHeight(Dialog dialog)
        {
            // From API 30 the height comes from the window's current metrics; older versions read
            // the size of the default display.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                return dialog.Window.WindowManager.CurrentWindowMetrics.Bounds.Height();
            }

            Point size = new Point();
            dialog.Window.WindowManager.DefaultDisplay.GetSize(size);
            return size.Y;
        }
    }
}
