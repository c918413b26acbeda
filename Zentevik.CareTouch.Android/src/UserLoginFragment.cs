/*
 * Runs the login screen for two kinds of server connection, chosen by the primary connection type:
 * CareTouch, Mobility, or Both. OnStart subscribes to the communication and mobility services and
 * starts them, and every subscription is tied to OnStopDisposables so OnStop ends it. A login
 * click checks the input fields, sends credentials or reconnects, and starts a progress dialog.
 * Lockdown, authentication, status and SSL callbacks then close that dialog, and its Dismissed
 * handler turns the status into an error alert. A second dialog tracks a ringtone update: one sync
 * request, then one file download per missing ringtone, and the new audio version is stored only
 * at the end. The fragment also asks for runtime permissions, overlay permission and exemption
 * from battery optimization while the connection type is CareTouch.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ConnectionConfigurationMgr = Zentevik.CareTouch.Business.ConnectionConfigurationMgr;
using ConnectionInfo = Zentevik.CareTouch.InfoObjects.ConnectionInfo;
using ConnectionInfoType = Zentevik.CareTouch.InfoObjects.ConnectionInfoType;
using System.Reactive.Disposables;
using CareTouchCommunication = CareEvent.EventCommunication.Client;
using CareTouchModel = CareEvent.EventCommunication.Model;
using Android.Views.InputMethods;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Relies on members of CareTouchFragment: BaseActivity for context and fragment management,
    /// OnStopDisposables for subscription lifetime, and RunOnUiThread for callbacks that arrive off
    /// the UI thread.
    /// </summary>
    public class UserLoginFragment : CareTouchFragment
    {
        /// <summary>
        /// Request code for the batch permission request; OnRequestPermissionsResult only acts on
        /// results that carry this code.
        /// </summary>
        private const int RequestIdMultiplePermissions = 1;
        /// <summary>
        /// Request code passed with the overlay settings screen launched from
        /// VerifyManageOverlayPermissionGranted.
        /// </summary>
        private const int RequestOverlayPermission = 2;

        /// <summary>
        /// Process-wide singletons; every instance of this fragment shares their state and
        /// subscribes to their observables.
        /// </summary>
        private readonly LogMgr _logMgr = LogMgr.Instance;
        private readonly ConnectionConfigurationMgr _connectionMgr = ConnectionConfigurationMgr.Instance;
        private readonly CareTouchCommunicationService _commService = CareTouchCommunicationService.Instance;
        private readonly MobilityConnectionService _mobilityService = MobilityConnectionService.Instance;

        /// <summary>
        /// Set in OnCreateView; the status handler and OnStart use it to check for Wi-Fi, which
        /// decides the error text and whether a scan starts.
        /// </summary>
        private ConnectivityManager _androidConnectivityMgr;

        /// <summary>
        /// Runs during a login or connection attempt; the status it is dismissed with decides which
        /// alert OnConnectDialogDismissed shows.
        /// </summary>
        private Zentevik.Platform.Android.ProgressDialogEx _connectProgressDialog;
        /// <summary>
        /// Runs while ringtones are downloaded; its dismissal status decides between the finished
        /// alert and the logged failure message.
        /// </summary>
        private Zentevik.Platform.Android.ProgressDialogEx _ringtoneProgressDialog;

        private EditText _usernameEditText;
        private EditText _passwordEditText;
        private TextInputLayout _passwordLayout;
        /// <summary>
        /// Ringtones still waiting to be downloaded, keyed by Guid. OnAudioSyncResponse replaces
        /// it, DownloadNextRingtone reads its first key, and each successful download removes one
        /// entry until it is empty.
        /// </summary>
        private CareTouchModel.GuidToEventRingtoneDictionary _ringtonesToDownload = new CareTouchModel.GuidToEventRingtoneDictionary();
        /// <summary>
        /// Size of the download list when the update began, used for the "n of m" progress title.
        /// For example, with 5 at the start and 3 left, the title shows 5 - 3 + 1 = 3 of 5.
        /// </summary>
        private int _ringtonesToDownloadInitialCount;
        /// <summary>
        /// Audio version reported by the server settings. It is written to storage only after every
        /// pending ringtone has downloaded.
        /// </summary>
        private int _serverRingtoneVersion = 1;

        /// <summary>
        /// Trimmed username taken at the moment of the click, so the change-password screen gets
        /// the name that was actually sent even if the field changes later.
        /// </summary>
        private string _attemptedUsername = string.Empty;
        /// <summary>
        /// Set when the ringtone update prompt is shown and cleared in OnStart, so the prompt
        /// appears at most once per start whichever button is pressed.
        /// </summary>
        private bool _didUserRespondToRingtonesPrompt;

        #region Permission Request

        /// <summary>
        /// On API 23 and above, gathers the four permissions not yet granted and asks for them in
        /// one request; results come back through OnRequestPermissionsResult. Below API 23 nothing
        /// is requested.
        /// </summary>
        private void VerifyRequiredPermissionsGranted()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var permissionsToRequest = new StringList();

                var callPhonePermission = ContextCompat.CheckSelfPermission(BaseActivity, global::Android.Manifest.Permission.CallPhone);
                var accessLocationPermission = ContextCompat.CheckSelfPermission(BaseActivity, global::Android.Manifest.Permission.AccessFineLocation);
                var readPhoneStatePermission = ContextCompat.CheckSelfPermission(BaseActivity, global::Android.Manifest.Permission.ReadPhoneState);
                var useSipPermission = ContextCompat.CheckSelfPermission(BaseActivity, global::Android.Manifest.Permission.UseSip);

                if (callPhonePermission != Permission.Granted)
                {
                    permissionsToRequest.Add(global::Android.Manifest.Permission.CallPhone);
                }

                if (accessLocationPermission != Permission.Granted)
                {
                    permissionsToRequest.Add(global::Android.Manifest.Permission.AccessFineLocation);
                }

                if (readPhoneStatePermission != Permission.Granted)
                {
                    permissionsToRequest.Add(global::Android.Manifest.Permission.ReadPhoneState);
                }

                if (useSipPermission != Permission.Granted)
                {
                    permissionsToRequest.Add(global::Android.Manifest.Permission.UseSip);
                }

                // When all four are already granted no request is made, and so no permission
                // result arrives.
                if (permissionsToRequest.Count > 0)
                {
                    ActivityCompat.RequestPermissions(BaseActivity, permissionsToRequest.ToArray(), RequestIdMultiplePermissions);
                }
            }
        }

        /// <summary>
        /// If battery optimization is still active for the app, opens the system prompt to exempt
        /// this package. When no activity can handle that intent, a dialog is shown whose OK button
        /// opens the general battery optimization settings instead.
        /// </summary>
        private void VerifyDozeModeWhitelist()
        {
            if (!AndroidAppHelper.IsDozeModeDisabled(BaseActivity))
            {
                var intent = new Intent(global::Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                // The "package:" URI names this app to the system prompt.
                intent.SetData(global::Android.Net.Uri.Parse(string.Concat("package:", BaseActivity.PackageName)));
                try
                {
                    // ActivityNotFoundException is the only failure caught; it leads to the manual
                    // fallback dialog below.
                    StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                    var dialogArgs = new SimpleDialogFragmentArgs
                    {
                        TitleString = AppResx.ApplicationName,
                        MessageString = AppResx.IdentificationActivityDisableBatteryOptimization,
                        PositiveButtonString = AppResx.ApplicationOk,
                        NegativeButtonString = AppResx.ApplicationCancel
                    };
                    var dialog = new SimpleDialogFragmentEx(dialogArgs);
                    dialog.SetPositiveHandler(OnManuallyWhitelistFromDozeMode);
                    dialog.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
                }
            }
        }

        /// <summary>
        /// Only on versions newer than P, and only while overlay permission is missing. Shows a
        /// dialog that cannot be cancelled and has a single button, which opens this package's
        /// overlay settings with RequestOverlayPermission.
        /// </summary>
        private void VerifyManageOverlayPermissionGranted()
        {
            if (Build.VERSION.SdkInt > BuildVersionCodes.P && !global::Android.Provider.Settings.CanDrawOverlays(BaseActivity))
            {
                var args = new SimpleDialogFragmentArgs
                {
                    TitleString = AppResx.Important,
                    MessageString = AppResx.DisplayOverAppsRequest,
                    PositiveButtonString = AppResx.DisplayOverAppsPositiveButton,
                    CanCancel = false
                };

                var intent = new Intent(global::Android.Provider.Settings.ActionManageOverlayPermission,
                    global::Android.Net.Uri.Parse(string.Concat("package:", BaseActivity.PackageName)));

                var dialog = new SimpleDialogFragmentEx(args);
                dialog.SetPositiveHandler((obj, clickArgs) =>
                {
                    StartActivityForResult(intent, RequestOverlayPermission);
                });
                dialog.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
            }
        }

        #endregion

        #region Lifecycle Methods


        /// <summary>
        /// HasOptionsMenu makes the host call OnCreateOptionsMenu for this fragment.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Both progress dialogs are created here because OnStart attaches their Dismissed handlers
        /// and OnStop and OnDestroyView use them.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.login_layout, container, false);

            BaseActivity.SupportActionBar.Title = AppResx.AuthenticationScreenTitle;
            BaseActivity.SupportActionBar.SetDisplayShowTitleEnabled(false);

            // The dialog's timeout comes from EstablishConnectionPopupTimeout; a Timeout dismissal
            // is turned into the unable-to-locate-server alert.
            _connectProgressDialog = new ProgressDialogEx(BaseActivity, CareTouchModel.EventDefinitions.EstablishConnectionPopupTimeout);
            _connectProgressDialog.SetTitle(AppResx.ConfigurationActivityProgressDialogTitle);
            _connectProgressDialog.SetMessage(AppResx.ConfigurationActivityProgressDialogDetails);

            _passwordEditText = view.FindViewById<EditText>(Resource.Id.passwordEditText);

            // The ringtone dialog starts with a timeout of 10000, which StartRingtoneUpdate and
            // DownloadNextRingtone re-arm. A Cancel dismissal from this button is logged but shows
            // no alert.
            _ringtoneProgressDialog = new ProgressDialogEx(BaseActivity, 10000);
            _ringtoneProgressDialog.SetCancelButton(AppResx.ApplicationCancel);

            _androidConnectivityMgr = (ConnectivityManager)BaseActivity.GetSystemService(Context.ConnectivityService);

            view.FindViewById<TextView>(Resource.Id.titleTextView).Text = AppResx.ApplicationName;
            view.FindViewById<TextView>(Resource.Id.disclaimerTextView).Text = AppResx.IdentificationActivityTextViewDisclaimer;
            _usernameEditText = view.FindViewById<EditText>(Resource.Id.usernameEditText);
            _passwordLayout = view.FindViewById<TextInputLayout>(Resource.Id.passwordLayout);
            _usernameEditText.Hint = AppResx.IdentificationActivityEditViewUsernameHint;

            _passwordEditText.Hint = AppResx.IdentificationActivityEditViewPasswordHint;

            view.FindViewById<TextView>(Resource.Id.versionTextView).Text = string.Format(AppResx.ApplicationVersion, AndroidAppHelper.GetVersionName(BaseActivity));

            var btn = view.FindViewById<Button>(Resource.Id.loginButton);
            btn.Text = AppResx.IdentificationActivityButtonLogin;
            btn.Click += OnLoginClicked;

            view.FindViewById<TextView>(Resource.Id.copyrightTextView).Text = AppResx.ApplicationCopyright;
            view.FindViewById<TextView>(Resource.Id.allRightsReservedTextView).Text = AppResx.ApplicationAllRightsReserved;

            // An error passed in the activity intent under this extra key is shown once as an
            // alert when the view is built.
            var error = BaseActivity.Intent.GetStringExtra("IdentificationActivity.ReconnectErrorKey");
            if (!string.IsNullOrEmpty(error))
            {
                var alert = new SimpleDialogFragmentEx(AppResx.ApplicationError, error, AppResx.ApplicationOk);
                alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
            }

            // Initialized here, before OnStart starts the background lookup that fills the
            // credential fields.
            ImprivataApi.Instance.Init();

            return view;
        }

        /// <summary>
        /// Runs on every start. Handlers and subscriptions are added again each time because OnStop
        /// removes the dismiss handlers and disposes OnStopDisposables.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _ringtoneProgressDialog.Dismissed += OnRingtoneDialogDismissed;
            _connectProgressDialog.Dismissed += OnConnectDialogDismissed;

            // Refreshes the device-management settings before the connection info is read below.
            RestrictionsHelper.GetLatestMdmSettings(BaseActivity);

            // WhenAnyValue emits the current value at once and again on each change. The
            // permission checks therefore run at start, and again whenever the primary connection
            // becomes CareTouch, as happens when a Both configuration is narrowed after a lockdown
            // response.
            _connectionMgr.WhenAnyValue(x => x.PrimaryConnectionInfo)
                .Subscribe((connInfo) =>
                {
                    if (connInfo.ConnectionType == InfoObjects.ConnectionInfoType.CareTouch)
                    {
                        VerifyManageOverlayPermissionGranted();

                        // The permission prompt is skipped once a permission result has been
                        // recorded, which OnRequestPermissionsResult does.
                        if (!CareTouchProvider.Instance.GetIsPermissionRequestCompleted())
                        {
                            VerifyRequiredPermissionsGranted();
                        }

                        VerifyDozeModeWhitelist();
                    }
                }).DisposeWith(OnStopDisposables);

            var primaryConnectionInfo = _connectionMgr.PrimaryConnectionInfo;
            // Both counts as CareTouch here, so a Both configuration subscribes to both services.
            if (primaryConnectionInfo.ConnectionType == ConnectionInfoType.CareTouch ||
                primaryConnectionInfo.ConnectionType == ConnectionInfoType.Both)
            {
                // Reset so that the ringtone update prompt can appear once during this start.
                _didUserRespondToRingtonesPrompt = false;

                _commService.ConnectionStatusChanged.Subscribe(OnStatusChanged).DisposeWith(OnStopDisposables);
                _commService.AudioSyncResponse.Subscribe(OnAudioSyncResponse).DisposeWith(OnStopDisposables);
                _commService.GetAudioFileResponse.Subscribe(OnGetAudioFileResponse).DisposeWith(OnStopDisposables);
                _commService.LockdownResponseReceived.Subscribe(OnLockdownResponseReceived).DisposeWith(OnStopDisposables);
                _commService.AuthenticationResponseReceived.Subscribe(OnAuthenticationResponseReceived).DisposeWith(OnStopDisposables);
                _commService.SettingsResponseReceived.Subscribe(OnSettingsResponseReceived).DisposeWith(OnStopDisposables);
                _commService.SslPolicyErrorOccured.Subscribe(OnSslError).DisposeWith(OnStopDisposables);

                // Stored settings are applied right away, so the password field's visibility and
                // the server ringtone version are set before any new settings response arrives.
                var serverSettings = CareTouchProvider.Instance.GetServerSettings();
                HandleServerSettings(serverSettings);
            }

            if (primaryConnectionInfo.ConnectionType == ConnectionInfoType.Mobility ||
                primaryConnectionInfo.ConnectionType == ConnectionInfoType.Both)
            {
                _mobilityService.LockdownResponseReceived.Subscribe(OnMobileLockdownReceived).DisposeWith(OnStopDisposables);
                _mobilityService.WhenAnyValue(x => x.CurrentSettings).Subscribe(OnMobileSettingsReceived).DisposeWith(OnStopDisposables);
                // Skip(1) drops the value WhenAnyValue emits on subscription, so only results
                // produced after this point can navigate away or show errors.
                _mobilityService.WhenAnyValue(x => x.AuthenticationResult)
                    .Skip(1)
                    .Subscribe(OnMobileAuthenticationResultReceived)
                    .DisposeWith(OnStopDisposables);
            }

            // Both services are started after the subscriptions are in place, whatever the
            // connection type.
            _commService.StartService();
            _mobilityService.Start();

            // Rebuilds the menu so the server-only items match the current connection type.
            BaseActivity.InvalidateOptionsMenu();

            // Starts a Wi-Fi scan when no Wi-Fi is available.
            if (!DeviceHelper.IsWifiAvailable(_androidConnectivityMgr))
            {
                DeviceHelper.StartScanEx((WifiManager)BaseActivity.GetSystemService(Context.WifiService));
            }

            // The credential lookup runs off the UI thread; it posts its results back itself.
            Task.Run(GetImprivataCredentials);
        }

        /// <summary>
        /// Both dialogs are dismissed while their handlers are still attached and before the
        /// services stop. A Success status gives the connect dialog no alert text.
        /// </summary>
        public override void OnStop()
        {
            _connectProgressDialog.Dismiss(DialogDismissStatuses.Success, String.Empty);
            _ringtoneProgressDialog.Dismiss(DialogDismissStatuses.Error, String.Empty);

            _connectProgressDialog.Dismissed -= OnConnectDialogDismissed;
            _ringtoneProgressDialog.Dismissed -= OnRingtoneDialogDismissed;

            _commService.StopService();
            _mobilityService.Stop();

            base.OnStop();
        }

        /// <summary>
        /// Dispose runs only when OnCreateView has created the dialogs.
        /// </summary>
        public override void OnDestroyView()
        {
            if (_connectProgressDialog != null)
            {
                _connectProgressDialog.Dispose();
                _ringtoneProgressDialog.Dispose();
                _usernameEditText.Dispose();
                _passwordEditText.Dispose();
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// Titles come from resources. The settings and ringtone items are visible only for
        /// CareTouch or Both. The label item is visible only when the current culture's
        /// three-letter language name equals "JPN" under StringHelper.IsEqual.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.login_menu, menu);
            var primaryConnectionInfo = _connectionMgr.PrimaryConnectionInfo;

            var showServerOptions = primaryConnectionInfo.ConnectionType == ConnectionInfoType.CareTouch ||
                                    primaryConnectionInfo.ConnectionType == ConnectionInfoType.Both;

            for (var i = 0; i < menu.Size(); i++)
            {
                var menuItem = menu.GetItem(i);

                switch (menuItem.ItemId)
                {
                    case Resource.Id.loginMenu_config:
                        menuItem.SetTitle(AppResx.IdentificationActivityMenuConfig);
                        break;

                    case Resource.Id.loginMenu_eula:
                        menuItem.SetTitle(AppResx.IdentificationActivityMenuEula);
                        break;

                    case Resource.Id.nfcSettings:
                        menuItem.SetTitle(AppResx.NfcDeploymentScreenTitle);
                        break;

                    case Resource.Id.loginMenu_settings:
                        menuItem.SetTitle(AppResx.IdentificationActivityMenuSettings);
                        menuItem.SetVisible(showServerOptions);
                        break;

                    case Resource.Id.loginMenu_ringtone:
                        menuItem.SetTitle(AppResx.IdentificationActivityUpdateRingtones);
                        menuItem.SetVisible(showServerOptions);
                        break;

                    case Resource.Id.japanLabelAction:
                        // The title is a fixed Japanese string and is not taken from resources.
                        menuItem.SetTitle("法定表示ラベル");
                        var currentCultureInfo = ComponentResolver.ResolveInterface<ILocalize>()
                            .GetCurrentCultureInfo();
                        menuItem.SetVisible(StringHelper.IsEqual(currentCultureInfo.ThreeLetterISOLanguageName, "JPN"));
                        break;
                }
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Returns true for each item handled here; any other item goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.loginMenu_config:
                    // Changing the server configuration needs confirmation; only the positive
                    // button opens the configuration screen.
                    var alert = new SimpleDialogFragmentEx(new SimpleDialogFragmentArgs
                    {
                        TitleString = AppResx.ApplicationConfirm,
                        MessageString = AppResx.IdentificationActivityModifyServerConfirmation,
                        PositiveButtonString = AppResx.ApplicationOk,
                        NegativeButtonString = AppResx.ApplicationCancel
                    });
                    alert.SetPositiveHandler(OnNavigateToConfigScreen);
                    alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
                    return true;

                case Resource.Id.loginMenu_settings:
                    var settingsIntent = new Intent(BaseActivity, typeof(SettingsActivity));
                    StartActivity(settingsIntent);
                    return true;

                case Resource.Id.nfcSettings:
                    var nfcIntent = new Intent(BaseActivity, typeof(NfcConfigureActivity));
                    StartActivity(nfcIntent);
                    return true;

                case Resource.Id.loginMenu_ringtone:
                    // Starts the same update flow as the Update button of the prompt in
                    // HandleServerSettings.
                    StartRingtoneUpdate();
                    return true;

                case Resource.Id.loginMenu_eula:
                    var eulaIntent = new Intent(BaseActivity, typeof(EulaActivity));
                    StartActivity(eulaIntent);
                    return true;

                case Resource.Id.japanLabelAction:
                    var japanLabelIntent = new Intent(BaseActivity, typeof(JapanLabelActivity));
                    StartActivity(japanLabelIntent);
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// The fields are filled only when the returned username is non-empty. The update runs on
        /// the UI thread and is skipped if the activity has been destroyed by then.
        /// </summary>
        private async Task GetImprivataCredentials()
        {
            var credentials = await ImprivataApi.Instance.GetCurrentUserInfo();
            if (credentials.Username.IsNonEmpty())
            {
                RunOnUiThread(() =>
                {
                    if (!BaseActivity.IsDestroyed)
                    {
                        _usernameEditText.Text = credentials.Username.ToInsecureString();
                        _passwordEditText.Text = credentials.Password.ToInsecureString();
                    }
                });
            }
        }

        /// <summary>
        /// Marks the request as completed whatever the user chose, so later starts do not ask
        /// again. Each denied permission is logged to the server as a warning; an empty result
        /// array logs nothing but still marks completion.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == RequestIdMultiplePermissions)
            {
                CareTouchProvider.Instance.SetPermissionRequestCompleted();

                for (int i = 0; i < permissions.Length; i++)
                {
                    // grantResults is read by the same index as permissions, one entry per
                    // requested permission.
                    if (grantResults[i] == Permission.Denied)
                    {
                        var errorString = $"The following dangerous permission has been denied : {permissions[i]}";
                        _logMgr.LogToServer(errorString, CareTouchModel.EventLogSeverities.Warning, CareTouchModel.EventLogTypes.UserAction);
                    }
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Both fields are checked before anything is sent. The password is required only while its
        /// layout is visible, and HandleServerSettings and OnMobileSettingsReceived control that
        /// visibility.
        /// </summary>
        private void OnLoginClicked(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(_usernameEditText.Text))
            {
                var alert = new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsMissingUsername, AppResx.ApplicationOk);
                alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
                return;
            }

            if (_passwordLayout.Visibility == ViewStates.Visible && string.IsNullOrEmpty(_passwordEditText.Text))
            {
                var alert = new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsMissingPassword, AppResx.ApplicationOk);
                alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
                return;
            }

            // The trimmed text is written back to the field, so later reads in the lockdown
            // handler use the same value.
            _usernameEditText.Text = _usernameEditText.Text.Trim();
            _attemptedUsername = _usernameEditText.Text;

            var connectionInfo = _connectionMgr.PrimaryConnectionInfo;
            // For Both neither branch runs and only the progress dialog starts; the lockdown
            // handlers later narrow Both to a single type.
            if (connectionInfo.ConnectionType == ConnectionInfoType.CareTouch)
            {
                if (_commService.IsConnected)
                {
                    var credentials = new UserCredentials
                    {
                        Username = _usernameEditText.Text,
                        Password = _passwordEditText.Text
                    };
                    _commService.AttemptAuthentication(credentials);
                }
                else
                {
                    // When not connected, the connection is restarted instead. When the lockdown
                    // response then arrives with the dialog showing, OnLockdownResponseReceived
                    // sends the credentials from the fields.
                    _commService.RestartConnection(false);
                }
            }
            else if (connectionInfo.ConnectionType == ConnectionInfoType.Mobility)
            {
                // The Mobility result arrives through the AuthenticationResult subscription set up
                // in OnStart.
                _mobilityService.SetUserInfo(_usernameEditText.Text, _passwordEditText.Text, true);
            }

            // Started in every path. The lockdown and mobility handlers check IsShowing to tell
            // whether a login is waiting.
            _connectProgressDialog.Start();
        }

        /// <summary>
        /// Sets the password field's visibility and records the server audio version. The update
        /// prompt appears only when that version differs from the stored one, the service is
        /// connected, and no prompt has been shown in this start. For example, server version 3
        /// against stored version 2 shows the prompt once.
        /// </summary>
        private void HandleServerSettings(CareTouchModel.EventSettingsResponse settings)
        {
            _passwordLayout.Visibility = EventMessageHelper.IsPasswordRequired(settings)
                ? ViewStates.Visible
                : ViewStates.Gone;

            _serverRingtoneVersion = EventMessageHelper.GetLastAudioVersion(settings);

            if (_serverRingtoneVersion != CareTouchProvider.Instance.GetLastAudioVersion() &&
                _commService.IsConnected &&
                !_didUserRespondToRingtonesPrompt)
            {
                var dialogArgs = new SimpleDialogFragmentArgs
                {
                    TitleString = AppResx.IdentificationActivityUpdateRingtonesTitle,
                    MessageString = AppResx.IdentificationActivityUpdateRingtonesMessage,
                    PositiveButtonString = AppResx.ApplicationUpdate,
                    NeutralButtonString = AppResx.ApplicationCancel
                };
                var dialog = new SimpleDialogFragmentEx(dialogArgs);
                dialog.SetPositiveHandler(OnUpdateRingtones);
                dialog.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
                // Set when the prompt is shown, not when a button is pressed, so settings that
                // arrive later during this start do not prompt again.
                _didUserRespondToRingtonesPrompt = true;
            }
        }

        #endregion

        #region Ringtone Update Methods

        /// <summary>
        /// The AudioSyncResponse continues the flow in OnAudioSyncResponse. Disconnect
        /// notifications stay off until OnRingtoneDialogDismissed turns them back on, whatever the
        /// outcome.
        /// </summary>
        private void StartRingtoneUpdate()
        {
            var audioSyncReq = new CareTouchModel.AudioSyncRequest();
            _commService.SendMessage(audioSyncReq);

            _ringtoneProgressDialog.SetTitle(AppResx.IdentificationActivityUpdateRingtonesTitle);
            _ringtoneProgressDialog.SetMessage(AppResx.IdentificationActivityUpdateRingtonesProgressMessageInitial);
            _ringtoneProgressDialog.RearmTimeout(10000);
            _ringtoneProgressDialog.Start();

            _commService.SetAllowDisconnectNotifications(false);
        }

        /// <summary>
        /// Downloads one ringtone at a time, and each GetAudioFileResponse triggers the next call.
        /// FirstOrDefault gives Guid.Empty when no keys are left, which ends the sequence.
        /// </summary>
        private void DownloadNextRingtone()
        {
            var firstRingtoneId = _ringtonesToDownload.Keys.FirstOrDefault();
            if (firstRingtoneId != Guid.Empty)
            {
                // The timeout is re-armed for each file, so it limits a single download and not
                // the whole sequence.
                _ringtoneProgressDialog.RearmTimeout(CareTouchModel.EventDefinitions.DownloadRingtoneTimeout);

                var firstRingtone = _ringtonesToDownload[firstRingtoneId];
                var progressTitleFormat = AppResx.IdentificationActivityUpdateRingtonesProgressTitle;
                _ringtoneProgressDialog.SetTitle(string.Format(progressTitleFormat, (_ringtonesToDownloadInitialCount - _ringtonesToDownload.Count + 1), _ringtonesToDownloadInitialCount));

                var progressMessageFormat = AppResx.IdentificationActivityUpdateRingtonesProgressMessage;
                _ringtoneProgressDialog.SetMessage(string.Format(progressMessageFormat, firstRingtone.Name));

                var audioFileReq = new CareTouchModel.GetAudioFileRequest();
                audioFileReq.RequestedRingtone = firstRingtoneId;
                _commService.SendMessage(audioFileReq);
            }
            else
            {
                // The version is stored only after every download succeeds, so a failure partway
                // through keeps the old stored version and the prompt can appear again.
                CareTouchProvider.Instance.StoreLastAudioVersion(_serverRingtoneVersion);
                _logMgr.LogToServer(string.Format("Ringtones successfully updated to version {0}", _serverRingtoneVersion), CareTouchModel.EventLogSeverities.Information, CareTouchModel.EventLogTypes.UserAction);
                _ringtoneProgressDialog.Dismiss(DialogDismissStatuses.Success, string.Empty);
            }
        }

        #endregion

        #region Notification Request Handling

        /// <summary>
        /// Only a non-Ok status does anything: each dialog that is showing is dismissed with an
        /// error. The text depends on whether Wi-Fi is available at that moment.
        /// </summary>
        private void OnStatusChanged(CareTouchCommunication.ConnectionUpdateArgs args)
        {
            if (args.Status != CareTouchModel.ConnectionStatuses.Ok)
            {
                if (DeviceHelper.IsWifiAvailable(_androidConnectivityMgr))
                {
                    if (_connectProgressDialog.IsShowing)
                    {
                        _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsUnableToConnect);
                    }
                    if (_ringtoneProgressDialog.IsShowing)
                    {
                        _ringtoneProgressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsUnableToSend);
                    }
                }
                else
                {
                    if (_connectProgressDialog.IsShowing)
                    {
                        _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsNoWifiAvailable);
                    }
                    if (_ringtoneProgressDialog.IsShowing)
                    {
                        _ringtoneProgressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsNoWifiAvailable);
                    }
                }
            }
        }

        /// <summary>
        /// VersionNotCompatible is handled the same way as Success.
        /// </summary>
        private void OnLockdownResponseReceived(CareTouchModel.EventLockdownAccessResponse lockdownResponse)
        {
            // On acceptance, logs a warning if overlay permission is missing, narrows Both to
            // CareTouch, and sends credentials only when a login is pending. For example, a Both
            // configuration becomes CareTouch with the same host and port, and the menu is rebuilt
            // to match.
            if (lockdownResponse.Result.Result == CareTouchModel.EventResults.Success ||
                lockdownResponse.Result.Result == CareTouchModel.EventResults.VersionNotCompatible)
            {
                if (Build.VERSION.SdkInt > BuildVersionCodes.P && !global::Android.Provider.Settings.CanDrawOverlays(BaseActivity))
                {
                    var errorMessage = "The application did not receive permission to draw overlays. Event popups will not display from background.";
                    _logMgr.LogToServer(errorMessage, CareTouchModel.EventLogSeverities.Warning);
                }

                var connectionInfo = _connectionMgr.PrimaryConnectionInfo;

                if (connectionInfo.ConnectionType == ConnectionInfoType.Both)
                {
                    var careTouchConnection = new ConnectionInfo
                    {
                        ConnectionType = ConnectionInfoType.CareTouch,
                        Hostname = connectionInfo.Hostname,
                        Port = connectionInfo.Port,
                    };

                    _connectionMgr.SetPrimaryConnectionDetails(careTouchConnection);
                    BaseActivity.InvalidateOptionsMenu();
                }

                if (_connectProgressDialog.IsShowing)
                {
                    // A pending login with no live connection is reported with the server-too-old
                    // message.
                    if (_commService.IsConnected)
                    {
                        var credentials = new UserCredentials
                        {
                            Username = _usernameEditText.Text,
                            Password = _passwordEditText.Text
                        };
                        _commService.AttemptAuthentication(credentials);
                    }
                    else
                    {
                        _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, AppResx.ErrorsServerTooOld);
                    }
                }
            }
            else if (_connectProgressDialog.IsShowing)
            {
                var resultText = lockdownResponse.Result.ResultText;
                if (String.IsNullOrEmpty(resultText))
                {
                    resultText = AppResx.ErrorsInvalidConnection;
                }
                _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, resultText);
            }
        }

        /// <summary>
        /// Runs on the UI thread and does nothing if the activity has been destroyed. On Success or
        /// VersionNotCompatible it narrows Both to Mobility, keeping host and port. Otherwise it
        /// reports the server text, or a default, only while a login is pending.
        /// </summary>
        private void OnMobileLockdownReceived(MobileLockdownAccessResponse lockdownResponse)
        {
            RunOnUiThread(() =>
            {
                if (BaseActivity.IsDestroyed)
                    return;

                if (lockdownResponse.Result.ResultCode.IsOneOf(MobileResultCodes.Success, MobileResultCodes.VersionNotCompatible))
                {
                    if (_connectionMgr.PrimaryConnectionInfo.ConnectionType == ConnectionInfoType.Both)
                    {
                        var currConnInfo = _connectionMgr.PrimaryConnectionInfo;

                        var mobilityConnection = new ConnectionInfo
                        {
                            ConnectionType = ConnectionInfoType.Mobility,
                            Hostname = currConnInfo.Hostname,
                            Port = currConnInfo.Port,
                        };

                        _connectionMgr.SetPrimaryConnectionDetails(mobilityConnection);
                        BaseActivity.InvalidateOptionsMenu();
                    }
                }
                else
                {
                    if (_connectProgressDialog.IsShowing)
                    {
                        var resultText = lockdownResponse.Result.ResultText;
                        if (string.IsNullOrEmpty(resultText))
                        {
                            resultText = AppResx.ErrorsInvalidConnection;
                        }
                        _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, resultText);
                    }
                }
            });
        }

        /// <summary>
        /// Success opens the main CareTouch activity and finishes this one. ChangeRequired opens
        /// the change-password screen with the attempted username and the requirement from
        /// ResultSubject. Any other result closes the dialog with the server text, or a default
        /// when it is empty.
        /// </summary>
        private void OnAuthenticationResponseReceived(CareTouchModel.EventAuthenticationResponse response)
        {
            if (response.Result.Result == CareTouchModel.EventResults.Success)
            {
                // Authentication still goes ahead when battery optimization is active; only a
                // warning is logged.
                if (!AndroidAppHelper.IsDozeModeDisabled(BaseActivity))
                {
                    _logMgr.LogToServer("Authenticated without disabling Android Doze mode", CareTouchModel.EventLogSeverities.Warning);
                }

                var intent = new Intent(BaseActivity, typeof(CareTouchMainActivity));
                StartActivity(intent);
                BaseActivity.Finish();
            }
            else if (response.Result.Result == CareTouchModel.EventResults.ChangeRequired)
            {
                var navToChangePassScreen = new ChangePasswordScreenArguments
                {
                    ChangePasswordServer = ConnectionInfoType.CareTouch,
                    UserDisplayName = response.UserDisplayName,
                    Username = _attemptedUsername,
                    PasswordRequirement = response.Result.ResultSubject
                };
                BaseActivity.NavigationMgr.DisplayChangePasswordScreen(navToChangePassScreen);
            }
            else
            {
                var resultText = response.Result.ResultText;
                if (string.IsNullOrEmpty(resultText))
                {
                    resultText = AppResx.ErrorsUnableToAuthenticate;
                }

                _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, resultText);
            }
        }

        /// <summary>
        /// Results are acted on only while the connect dialog is showing, so a result with no login
        /// pending is ignored. Success opens the mobile main activity with a boolean extra set to
        /// true.
        /// </summary>
        private void OnMobileAuthenticationResultReceived(MobileResult mobileResult)
        {
            RunOnUiThread(() =>
            {
                if (BaseActivity.IsDestroyed)
                    return;

                if (_connectProgressDialog.IsShowing)
                {
                    if (mobileResult.ResultCode == MobileResultCodes.Success)
                    {
                        var intent = new Intent(BaseActivity, typeof(MobileCaregiverMainActivity));
                        intent.PutExtra("IntentKeys.IntentKey1", true);
                        StartActivity(intent);
                        BaseActivity.Finish();
                    }
                    else if (mobileResult.ResultCode == MobileResultCodes.PasswordChangeRequired)
                    {
                        var navToChangePassScreen = new ChangePasswordScreenArguments
                        {
                            ChangePasswordServer = ConnectionInfoType.Mobility,
                            Username = _attemptedUsername,
                            PasswordRequirement = mobileResult.ResultSubject,

                        };
                        // The Mobility change-password arguments carry no display name, unlike the
                        // CareTouch path.
                        BaseActivity.NavigationMgr.DisplayChangePasswordScreen(navToChangePassScreen);
                    }
                    else
                    {
                        var resultText = mobileResult.ResultText;
                        if (string.IsNullOrEmpty(resultText))
                        {
                            resultText = AppResx.ErrorsUnableToAuthenticate;
                        }
                        _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, resultText);
                    }
                }
            });
        }

        /// <summary>
        /// CareTouch settings go through the same path as the stored settings applied in OnStart,
        /// including the ringtone version check.
        /// </summary>
        private void OnSettingsResponseReceived(CareTouchModel.EventSettingsResponse settingsResponse)
        {
            HandleServerSettings(settingsResponse);
        }

        /// <summary>
        /// Mobility settings only change whether the password field is shown; no ringtone check is
        /// made for them.
        /// </summary>
        private void OnMobileSettingsReceived(MobileSettingsResponse settingResponse)
        {
            RunOnUiThread(() =>
            {
                if (BaseActivity.IsDestroyed)
                    return;

                _passwordLayout.Visibility = MobilityServerMessageHelper.IsPasswordRequired(settingResponse)
                    ? ViewStates.Visible
                    : ViewStates.Gone;
            });
        }

        private void OnUpdateRingtones(object sender, DialogClickEventArgs args)
        {
            StartRingtoneUpdate();
        }

        /// <summary>
        /// CompareRingtones replaces the pending download list and returns the set to delete, and
        /// those are removed locally first. If nothing needs downloading, DownloadNextRingtone
        /// finishes at once and stores the new version.
        /// </summary>
        private void OnAudioSyncResponse(CareTouchModel.AudioSyncResponse audioSyncResponse)
        {
            RingtoneMgr.CompareRingtones(audioSyncResponse, out _ringtonesToDownload, out CareTouchModel.GuidToEventRingtoneDictionary ringtonesToDelete);
            foreach (var ringtone in ringtonesToDelete.Values)
            {
                RingtoneMgr.DeleteRingtone(BaseActivity, ringtone);
            }

            // Recorded before the first download so the progress title starts at 1 of the total.
            _ringtonesToDownloadInitialCount = _ringtonesToDownload.Count;
            DownloadNextRingtone();
        }

        private void OnGetAudioFileResponse(CareTouchModel.GetAudioFileResponse downloadedRingtoneResponse)
        {
            if (downloadedRingtoneResponse.Result.Result == CareTouchModel.EventResults.Success)
            {
                RingtoneMgr.SaveRingtone(BaseActivity, downloadedRingtoneResponse.Ringtone);

                // Removed by the Id of the returned ringtone, which is then no longer the first
                // key the next call picks.
                _ringtonesToDownload.Remove(downloadedRingtoneResponse.Ringtone.Id);
                DownloadNextRingtone();
            }
            else
            {
                // One failed file ends the whole update; the remaining entries stay in the
                // dictionary until the next sync replaces it.
                _ringtoneProgressDialog.Dismiss(DialogDismissStatuses.Error, downloadedRingtoneResponse.Result.ResultText);
            }
        }

        /// <summary>
        /// Timeout becomes the unable-to-locate-server message, and Error uses its text when one is
        /// present. Success, Cancel, and Error without text show no alert. Afterwards, if the type
        /// is CareTouch and the service is not connected, the connection is restarted so the next
        /// login can use it.
        /// </summary>
        private void OnConnectDialogDismissed(object sender, DismissedStatusEventArgs args)
        {
            var dialogText = String.Empty;

            if (args.Status == DialogDismissStatuses.Timeout)
            {
                dialogText = AppResx.ErrorsUnableToLocateServer;
            }
            else if (args.Status == DialogDismissStatuses.Error && !String.IsNullOrEmpty(args.DismissText))
            {
                dialogText = args.DismissText;
            }

            if (!string.IsNullOrEmpty(dialogText))
            {
                var alert = new SimpleDialogFragmentEx(AppResx.ApplicationError, dialogText, AppResx.ApplicationOk);
                alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
            }

            if (!_commService.IsConnected &&
                _connectionMgr.PrimaryConnectionInfo.ConnectionType == ConnectionInfoType.CareTouch)
            {
                _commService.RestartConnection(false);
            }
        }

        /// <summary>
        /// Success shows the finished alert. Any other status fills the failure message with the
        /// reason: timeout, cancel, a generic error when no text was given, or the dismissal text.
        /// A cancel is logged but not shown.
        /// </summary>
        private void OnRingtoneDialogDismissed(object sender, DismissedStatusEventArgs args)
        {
            if (args.Status == DialogDismissStatuses.Success)
            {
                var alert = new SimpleDialogFragmentEx(AppResx.IdentificationActivityUpdateRingtonesTitle, AppResx.IdentificationActivityUpdateRingtonesFinished, AppResx.ApplicationOk);
                alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
            }
            else
            {
                var errorMessage = AppResx.IdentificationActivityUpdateRingtonesFailed;

                if (args.Status == DialogDismissStatuses.Timeout)
                {
                    errorMessage = string.Format(errorMessage, AppResx.ApplicationTimeout);
                }
                else if (args.Status == DialogDismissStatuses.Cancel)
                {
                    errorMessage = string.Format(errorMessage, AppResx.ApplicationCancel);
                }
                else if (String.IsNullOrEmpty(args.DismissText))
                {
                    errorMessage = string.Format(errorMessage, AppResx.ApplicationError);
                }
                else
                {
                    errorMessage = string.Format(errorMessage, args.DismissText);
                }

                if (args.Status != DialogDismissStatuses.Cancel)
                {
                    var alert = new SimpleDialogFragmentEx(AppResx.ApplicationError, errorMessage, AppResx.ApplicationOk);
                    alert.Show(BaseActivity.SupportFragmentManager, "SimpleDialogFragmentEx");
                }

                _logMgr.LogToServer(errorMessage, CareTouchModel.EventLogSeverities.Warning, CareTouchModel.EventLogTypes.UserAction);
            }

            // Runs for every outcome and undoes the suppression set in StartRingtoneUpdate.
            _commService.SetAllowDisconnectNotifications(true);
        }

        /// <summary>
        /// Fallback for devices without the per-app prompt; it opens the general battery
        /// optimization list, where the user must find the app.
        /// </summary>
        private void OnManuallyWhitelistFromDozeMode(object sender, EventArgs args)
        {
            var intent = new Intent(global::Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
            StartActivity(intent);
        }

        /// <summary>
        /// Reached only through the confirmation dialog opened from the config menu item.
        /// </summary>
        private void OnNavigateToConfigScreen(object sendeer, EventArgs args)
        {
            var intent = new Intent(BaseActivity, typeof(ConfigurationActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// SSL errors are reported only while a login is pending; the error string becomes the
        /// dismissal text that OnConnectDialogDismissed shows.
        /// </summary>
        private void OnSslError(string error)
        {
            if (_connectProgressDialog.IsShowing)
            {
                _connectProgressDialog.Dismiss(DialogDismissStatuses.Error, error);
            }
        }

        #endregion
    }
}
