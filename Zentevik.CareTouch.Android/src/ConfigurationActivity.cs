/*
 * Lets the user enter a server host and port, checks them, starts a connection and keeps a
 * progress dialog open until a lockdown response decides the result. On success it opens
 * UserLoginActivity and finishes. A hostname of "mcgdemo" goes to the mobility service, and so
 * does any primary lockdown result not handled explicitly. Every error (timeout, SSL, rejected
 * lockdown, old server) is reported by dismissing the progress dialog with a text, which
 * OnDialogDismissed turns into an error dialog. Service subscriptions live from OnStart to OnStop,
 * while mobility subscriptions sit in their own CompositeDisposable that is cleared on each new
 * attempt and on stop.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Widget;

using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using Zentevik.Platform.Android;

using CEClient = CareEvent.EventCommunication.Client;
using CEModel = CareEvent.EventCommunication.Model;
using MobileResults = Zentevik.iX.MobilePhysioData.MobileResultCodes;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// With these configuration changes the activity is not recreated on rotation or keyboard
    /// changes, so the fields and an open progress dialog persist.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ConfigurationActivity : BaseCareTouchActivity
    {
        #region Constants

        /// <summary>
        /// Ports below this or above UInt16.MaxValue (65535) are rejected in OnConnectClicked.
        /// </summary>
        private const int MinPortInt = 1024;
        /// <summary>
        /// Exact equality means the toggle fires once per activity instance; the restart it
        /// triggers creates a new instance with the count back at 0.
        /// </summary>
        private const int MaxEnglishResetTapCount = 7;

        #endregion

        #region Private Fields

        private readonly ConnectionConfigurationMgr _connConfigMgr = ConnectionConfigurationMgr.Instance;
        private readonly CareTouchCommunicationService _commService = CareTouchCommunicationService.Instance;
        private readonly MobilityConnectionService _mobilityService = MobilityConnectionService.Instance;
        private readonly LocalizationMgr _localizationMgr = LocalizationMgr.Instance;
        /// <summary>
        /// Kept apart from OnStopDisposables because these subscriptions are rebuilt on every
        /// mobility attempt.
        /// </summary>
        private readonly CompositeDisposable _mobilitySubscriptions = new CompositeDisposable();

        private ConnectivityManager _androidConnectivityMgr;

        private TextView _applicationName;
        private ProgressDialogEx _progressDialog;
        private EditText _hostnameEditText;
        private EditText _portEditText;
        private TextView _mdmWarningText;
        private TextView _versionText;
        /// <summary>
        /// Makes sure Stop is called only after Start, and only once per start.
        /// </summary>
        private bool _isMobilityStarted;
        private int _tapCount;

        #endregion

        #region Public Methods

        /// <summary>
        /// Called when the activity is first created. 
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SupportActionBar.Title = AppResx.ConfigurationScreenTitle;

            this.SetContentView(Resource.Layout.view_configuration);

            // Show progress dialog
            _progressDialog = new ProgressDialogEx(this, CEModel.EventDefinitions.EstablishConnectionPopupTimeout);
            _progressDialog.SetTitle(AppResx.ConfigurationActivityProgressDialogTitle);
            _progressDialog.SetMessage(AppResx.ConfigurationActivityProgressDialogDetails);
            _progressDialog.Dismissed += OnDialogDismissed;

            // Set translation
            _applicationName = FindViewById<TextView>(Resource.Id.app_name_text_view);
            _applicationName.Text = AppResx.ApplicationName;

            _hostnameEditText = FindViewById<EditText>(Resource.Id.hostname_edit_text);
            _hostnameEditText.Hint = AppResx.ConfigurationActivityEditViewHostnameHint;

            _portEditText = FindViewById<EditText>(Resource.Id.port_edit_text);
            _portEditText.Hint = AppResx.ConfigurationActivityEditViewPortHint;

            _mdmWarningText = FindViewById<TextView>(Resource.Id.mdm_warning_text);
            _mdmWarningText.Text = AppResx.MdmManagedSettingsWarning;

            _versionText = FindViewById<TextView>(Resource.Id.version_text);
            string versionString = AppResx.ApplicationVersion;
            _versionText.Text = string.Format(versionString, AndroidAppHelper.GetVersionName(this));

            Button connectButton = FindViewById<Button>(Resource.Id.connect_button);
            connectButton.Text = AppResx.ConfigurationActivityButtonConnect;
            connectButton.Click += OnConnectClicked;

            FindViewById<TextView>(Resource.Id.copyright_text).Text = AppResx.ApplicationCopyright;
            FindViewById<TextView>(Resource.Id.all_rights_reserved_text).Text = AppResx.ApplicationAllRightsReserved;

            _androidConnectivityMgr = (ConnectivityManager)GetSystemService(ConnectivityService);

            // When a primary connection is already configured, the fields are prefilled and Up
            // navigation is enabled; otherwise only a default port is filled in.
            ConnectionInfo info = _connConfigMgr.PrimaryConnectionInfo;
            if (info.ConnectionType != ConnectionInfoType.None)
            {
                _hostnameEditText.Text = info.Hostname;
                _portEditText.Text = info.Port.ToString();

                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                this.SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            else
            {
                // This default port is shown when no connection has been configured yet.
                _portEditText.Text = 5280.ToString();
            }

            _versionText.Click += OnVersionClicked;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Checked on every start, so a change to managed restrictions made while the activity
            // was stopped takes effect. When settings are managed, the fields are disabled and
            // grayed and the warning is shown.
            bool serverSettingsManaged = RestrictionsHelper.AreServerSettingsManaged(this);

            _hostnameEditText.Enabled = !serverSettingsManaged;
            _portEditText.Enabled = !serverSettingsManaged;
            _mdmWarningText.SetIsVisible(serverSettingsManaged);

            if (serverSettingsManaged)
            {
                _hostnameEditText.SetTextColor(global::Android.Graphics.Color.Gray);
                _portEditText.SetTextColor(global::Android.Graphics.Color.Gray);
            }
            else
            {
                _hostnameEditText.SetTextColor(global::Android.Graphics.Color.White);
                _portEditText.SetTextColor(global::Android.Graphics.Color.White);
            }

            _commService.ConnectionStatusChanged.Subscribe(OnConnectionStatusChanged)
                                                .DisposeWith(OnStopDisposables);

            _commService.LockdownResponseReceived.Subscribe(OnLockdownResponseReceived)
                                                 .DisposeWith(OnStopDisposables);

            _commService.SslPolicyErrorOccured.Subscribe(OnSslError)
                                              .DisposeWith(OnStopDisposables);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Dismissing with the Dismissed status shows no error dialog, so leaving the screen
            // cancels an attempt silently.
            RemovePatientCommunicationMgr();

            _progressDialog.Dismiss(DialogDismissStatuses.Dismissed, String.Empty);
        }

        protected override void OnDestroy()
        {
            _versionText.Click -= OnVersionClicked;

            _progressDialog.Dispose();
            _hostnameEditText.Dispose();
            _portEditText.Dispose();
            _mdmWarningText.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Up arrow handler. 
        /// </summary>
        /// <returns></returns>
        public override bool OnSupportNavigateUp()
        {
            // Makes the Up arrow behave exactly like Back.
            OnBackPressed();

            return true;
        }

        #endregion

        #region Private Methods

        private void RemovePatientCommunicationMgr()
        {
            // Clear disposes the current subscriptions but leaves the CompositeDisposable usable
            // for the next attempt.
            _mobilitySubscriptions.Clear();

            if (_isMobilityStarted)
            {
                _isMobilityStarted = false;
                _mobilityService.Stop();
            }
        }

        private void AttemptPatientMonitoringConnection()
        {
            // Tearing down first prevents duplicate lockdown handlers and a second Start when an
            // attempt is repeated.
            RemovePatientCommunicationMgr();

            this._mobilityService.LockdownResponseReceived.Subscribe(OnMobileLockdownReceived)
                                                          .DisposeWith(_mobilitySubscriptions);

            // The port is parsed again from the text box rather than passed in from
            // OnConnectClicked.
            _mobilityService.AttemptPrimaryConnection(_hostnameEditText.Text, Int32.Parse(_portEditText.Text));
            _mobilityService.Start();

            _isMobilityStarted = true;
        }

        private void OnConnectClicked(Object sender, EventArgs args)
        {
            if (String.IsNullOrEmpty(_hostnameEditText.Text))
            {
                var dialogFragment = new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsMissingHostname, AppResx.ApplicationOk);
                dialogFragment.Show(SupportFragmentManager, "SimpleDialogFragmentEx");
                return;
            }

            Int32 port;
            // With these styles and the invariant culture, " 8080 " and "+2000" are accepted,
            // while "80" (below 1024), "70000" (above 65535) and "abc" (unparseable) show the
            // invalid-port error.
            if (!Int32.TryParse(_portEditText.Text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out port) || port < MinPortInt || port > UInt16.MaxValue)
            {
                var dialogFragment = new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsInvalidPort, AppResx.ApplicationOk);
                dialogFragment.Show(SupportFragmentManager, "SimpleDialogFragmentEx");
                return;
            }

            // This hostname skips the primary service and goes straight to the mobility
            // connection.
            if (Zentevik.Platform.StringHelper.IsEqual(_hostnameEditText.Text, "mcgdemo"))
            {
                // Hard code for Patient Monitoring Demo. 
                AttemptPatientMonitoringConnection();
            }
            else
            {
                _commService.AttemptPrimaryConnection(_hostnameEditText.Text, port);
            }

            // Started for both paths. It closes through a response handler, an error, its own
            // timeout or OnStop.
            _progressDialog.Start();
        }

        private void OnVersionClicked(object sender, EventArgs touchEventArgs)
        {
            _tapCount++;

            // After toggling, the activity restarts with its task cleared so all on-screen text is
            // loaded again under the new localization setting.
            if (_tapCount == MaxEnglishResetTapCount)
            {
                _localizationMgr.ToggleMaxEnglish();

                var intent = new Intent(this, typeof(ConfigurationActivity));
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(intent);
            }
        }

        private void OnConnectionStatusChanged(CEClient.ConnectionUpdateArgs args)
        {
            // Only a timed-out disconnect is acted on. If Wi-Fi is available the message is the
            // generic unable-to-connect one; otherwise it is the no-Wi-Fi one.
            if (args.Status == CEModel.ConnectionStatuses.DisconnectedTimedOut)
            {
                if (DeviceHelper.IsWifiAvailable(this._androidConnectivityMgr))
                {
                    _progressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsUnableToConnect);
                    return;
                }

                _progressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsNoWifiAvailable);
            }
        }

        private void OnLockdownResponseReceived(CEModel.EventLockdownAccessResponse lockdownResponse)
        {
            switch (lockdownResponse.Result.Result)
            {
                case CEModel.EventResults.Success:
                case CEModel.EventResults.LicenseExpired: // Still allow Login and we handle later.
                    // The server must report version 3.0 or higher, so a server at 2.5 gets the
                    // server-too-old error and the dialog closes.
                    if (lockdownResponse.ServerVersion >= 3.0)
                    {
                        // Passed all checks, go to login
                        var intent = new Intent(this, typeof(UserLoginActivity));
                        StartActivity(intent);
                        Finish();
                    }
                    else
                    {
                        _progressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsServerTooOld);
                    }
                    break;
                // Shows the server's own result text, falling back to the generic
                // invalid-connection message when that text is empty.
                case CEModel.EventResults.NoLicense:
                    string resultText = lockdownResponse.Result.ResultText;
                    if (String.IsNullOrEmpty(resultText))
                    {
                        resultText = AppResx.ErrorsInvalidConnection;
                    }

                    _progressDialog.Dismiss(DialogDismissStatuses.Error, resultText);
                    break;
                default:
                    // If this is a primary MCG connection, attempt to connect to the Patient Monitoring Demo
                    AttemptPatientMonitoringConnection();
                    break;
            }
        }

        private void OnMobileLockdownReceived(MobileLockdownAccessResponse lockdownResponse)
        {
            // Runs on the UI thread. The IsDestroyed check drops a response that arrives after the
            // activity is gone.
            RunOnUiThread(() =>
            {
                if (IsDestroyed)
                {
                    return;
                }

                // Unlike the primary path, there is no server-version check here.
                switch (lockdownResponse.Result.ResultCode)
                {
                    case MobileResults.Success:
                    case MobileResults.LicenseExpired:
                        // Passed all checks, go to login
                        var intent = new Intent(this, typeof(UserLoginActivity));
                        StartActivity(intent);
                        Finish();
                        break;
                    default:
                        String resultText = lockdownResponse.Result.ResultText;

                        if (String.IsNullOrEmpty(resultText))
                        {
                            resultText = AppResx.ErrorsInvalidConnection;
                        }

                        _progressDialog.Dismiss(DialogDismissStatuses.Error, resultText);
                        break;
                }
            });
        }

        private void OnDialogDismissed(Object sender, DismissedStatusEventArgs args)
        {
            String dismissText = String.Empty;

            // A plain Dismissed status yields no dialog. An Error status with empty text falls
            // back to the unable-to-locate-server message.
            if (args.Status != DialogDismissStatuses.Dismissed)
            {
                dismissText = args.DismissText;
                if (String.IsNullOrEmpty(dismissText))
                {
                    dismissText = AppResx.ErrorsUnableToLocateServer;
                }
            }

            if (!String.IsNullOrEmpty(dismissText))
            {
                var dialogFragment = new SimpleDialogFragmentEx(AppResx.ApplicationError, dismissText, AppResx.ApplicationOk);
                dialogFragment.Show(SupportFragmentManager, "SimpleDialogFragmentEx");
            }
        }

        private void OnSslError(String error)
        {
            // An SSL error that arrives while no connection attempt is showing the dialog is
            // ignored.
            if (_progressDialog.IsShowing)
            {
                _progressDialog.Dismiss(DialogDismissStatuses.Error, error);
            }
        }

        #endregion
    }
}
