/*
 * Hosts the NFC write screen: it checks that the device has an enabled NFC adapter, embeds the
 * fragment that edits and writes the configuration, and routes every discovered tag back to itself
 * while it is in the foreground. Foreground dispatch is turned on in OnResume and off in OnPause,
 * so tags reach this screen only while it is visible. Each tag arrives through OnNewIntent and is
 * stored there. The NfcTagDetected event then tells the subscribed fragment that GetTag now
 * returns that tag.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Widget;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Activity hosting the screen that writes the connection configuration to an NFC tag.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask,
              ConfigurationChanges = ConfigChanges.KeyboardHidden |
                                     ConfigChanges.Orientation |
                                     ConfigChanges.ScreenSize,
              Exported = true)]
    public class NfcConfigureActivity : BaseCareTouchActivity
    {
        #region Private Fields

        /// <summary>
        /// Null when the device has no NFC hardware, in which case OnCreate finishes the activity
        /// before the dispatch fields are set.
        /// </summary>
        private NfcAdapter _nfcAdapter;
        /// <summary>
        /// Intent the adapter delivers for a scanned tag; it targets this activity, so the tag
        /// arrives in OnNewIntent of the running instance.
        /// </summary>
        private PendingIntent _pendingIntent;
        /// <summary>
        /// A single filter for ActionTagDiscovered, so foreground dispatch catches any tag, whether
        /// or not it holds NDEF content.
        /// </summary>
        private IntentFilter[] _writeTagFilters;
        /// <summary>
        /// Most recently scanned tag; each discovery replaces it and nothing clears it, so GetTag
        /// can return a tag that has already left the field.
        /// </summary>
        private Tag _tag;

        #endregion

        #region Events

        /// <summary>
        /// Event fired when an NFC tag is detected.
        /// </summary>
        public event EventHandler<EventArgs> NfcTagDetected;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Method called when application data is to be restored.
        /// </summary>
        /// <param name="savedInstanceState"> Application state to be restored</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.Title = AppResx.NfcDeploymentScreenTitle;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            //set the preference fragment as the preference holder
            SupportFragmentManager.BeginTransaction()
                .Replace(global::Android.Resource.Id.Content, new NfcConfigureFragment())
                .Commit();

            var notificationIntent = new Intent(this, typeof(NfcConfigureActivity));
            // SingleTop, together with the SingleTask launch mode, makes the pending intent reuse
            // this instance instead of creating a new one.
            notificationIntent.AddFlags(ActivityFlags.SingleTop);

            _nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            // With no adapter, or with NFC switched off, no tag can be written, so the screen
            // shows a message and closes at once.
            if (_nfcAdapter == null)
            {
                Toast.MakeText(this, AppResx.NfcDeploymentNfcUnsupportedError, ToastLength.Long).Show();
                Finish();
                return;
            }
            if (!_nfcAdapter.IsEnabled)
            {
                Toast.MakeText(this, AppResx.NfcDeploymentNfcDisabledError, ToastLength.Long).Show();
                Finish();
                return;
            }
            // CancelCurrent replaces any earlier pending intent with request code 0. Mutable is
            // needed because the system adds the tag extras to this intent when it dispatches.
            _pendingIntent = PendingIntent.GetActivity(this,
                                                       0,
                                                       notificationIntent,
                                                       PendingIntentFlags.CancelCurrent |
                                                       PendingIntentFlags.Mutable);
            var tag = new IntentFilter(NfcAdapter.ActionTagDiscovered);
            tag.AddCategory(Intent.CategoryDefault);
            _writeTagFilters = new[] { tag };
        }

        /// <summary>
        /// Called when activity is resuming.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // While the screen is visible, this activity gets tag intents ahead of other apps; the
            // null tech list leaves the choice to the filters alone.
            _nfcAdapter.EnableForegroundDispatch(this, _pendingIntent, _writeTagFilters, null);
        }

        /// <summary>
        /// Method called when activity is paused.
        /// </summary>
        protected override void OnPause()
        {
            // Dispatch has to be disabled before the activity leaves the foreground, which is why
            // this call comes before the base call.
            _nfcAdapter.DisableForegroundDispatch(this);
            base.OnPause();
        }

        /// <summary>
        /// Method called when activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Method called when navigation up.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            // Up navigation behaves like Back, returning to the screen that launched this one.
            OnBackPressed();
            return true;
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Only tag discoveries are handled. The tag is stored before the event fires, so
            // subscribers that read GetTag see the new tag.
            if (NfcAdapter.ActionTagDiscovered.Equals(intent.Action))
            {
                _tag = (Tag)intent.GetParcelableExtra(NfcAdapter.ExtraTag);
                DelegateHelper.Fire(NfcTagDetected);
            }
        }

        /// <summary>
        /// A property despite its name; it returns null until the first tag has been scanned.
        /// </summary>
        public Tag GetTag { get { return _tag; } }

        #endregion
    }
}
