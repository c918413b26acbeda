using System;
using Android.Content;
using Android.Database;
using Android.Media;
using Android.OS;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Watches the system settings for the volume of one audio stream and reports when it went
    /// down, as a press of the volume down key does, with the volume it had before.
    /// </summary>
    public class SettingsContentObserver : ContentObserver
    {
        private readonly Context _context;
        private readonly Stream _audioStream;
        private readonly AudioManager _audioManager;
        private int _previousVolume;

        public SettingsContentObserver(Context context, Stream audioStream, Handler handler) : base(handler)
        {
            _context = context;
            _audioStream = audioStream;
            _audioManager = (AudioManager)context.GetSystemService(Context.AudioService);
            _previousVolume = _audioManager.GetStreamVolume(audioStream);
        }

        /// <summary>
        /// Raised with the volume the stream had before it was turned down.
        /// </summary>
        public event EventHandler<IntEventArgs> VolumeDownKeyPressed;

        public void RegisterObserver()
        {
            _context.ContentResolver.RegisterContentObserver(global::Android.Provider.Settings.System.ContentUri, true, this);
        }

        public void UnregisterObserver()
        {
            _context.ContentResolver.UnregisterContentObserver(this);
        }

        public override void OnChange(bool selfChange)
        {
            base.OnChange(selfChange);

            int currentVolume = _audioManager.GetStreamVolume(_audioStream);
            int previousVolume = _previousVolume;
            _previousVolume = currentVolume;

            if (currentVolume < previousVolume)
            {
                VolumeDownKeyPressed?.Invoke(this, new IntEventArgs(previousVolume));
            }
        }
    }
}
