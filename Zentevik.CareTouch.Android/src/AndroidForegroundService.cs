/*
 * Runs the app's long-lived Android foreground service, which keeps the shared
 * CareTouchCommunicationService running and holds Wi-Fi and CPU awake locks while the service
 * exists. OnCreate subscribes to connection, log-off and badge-login streams, starts the
 * communication service and locks, and replays events left pending by an earlier run. Each change
 * in connection state rebuilds the persistent notification through StartOrUpdateService.
 * OnStartCommand handles restarts by the system, and OnDestroy releases everything OnCreate
 * acquired. A log-off stops the service and sends the user back to the login screen.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using AndroidX.Core.App;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using ReactiveUI;
using Log = Zentevik.CareTouch.Business.LogMgr;
namespace Zentevik.CareTouch.Android
{
    [Service(Label = "@string/EventCommunicationServiceLabel")]
    public partial class AndroidForegroundService : Service
    {
        #region Members

        /// <summary>
        /// Shared singleton; this service starts it in OnCreate and stops it in OnDestroy, while
        /// other screens may also start and stop it.
        /// </summary>
        private readonly CareTouchCommunicationService _commService = CareTouchCommunicationService.Instance;
        private readonly Log _logMgr = Log.Instance;
        private ConnectivityManager _androidConnectivityMgr;
        private WifiManager _wifiManager;
        private WifiManager.WifiLock _wifiLock;
        private PowerManager.WakeLock _forceWakeUpLock;
        private WifiChangeReceiver _wifiConnectivityReceiver;
        /// <summary>
        /// Re-armed to true each time the connection comes up in OnConnectionStatusChanged.
        /// </summary>
        private bool _shouldWarnFailedWifiScan = true;
        /// <summary>
        /// Holds every subscription made in OnCreate so OnDestroy can end them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        private const string Name = "EventCommunicationService";

        /// <summary>
        /// Must match the channel created in OnCreate on Android O and later, or the notification
        /// has no channel to post to.
        /// </summary>
        private const string ServiceForegroundNotificationChannelId = "EventCommunicationService.ServiceForegroundNotificationChannelId";

        /// <summary>
        /// True from OnCreate until OnDestroy; static, so other code can check it without a service
        /// instance.
        /// </summary>
        public static bool IsRunning { get; set; }

        #endregion //Members

        #region ServiceBase overrides

        /// <summary>
        /// Called on every connection change; because StartForeground is given the same
        /// notification id each time, later calls replace the shown notification rather than adding
        /// another.
        /// </summary>
        private void StartOrUpdateService(string tickerText, string detailText, int serviceIcon)
        {
            var resultIntent = new Intent(this, typeof(UserLoginActivity));

            // Request code 1 with CancelCurrent replaces any earlier pending intent for the login
            // screen; Immutable is required for pending intents on Android 12 and later.
            var pResultIntent = PendingIntent.GetActivity(this, 1, resultIntent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            var contentTitle = AppResx.EventCommunicationServiceServiceTitle;

            var note = new NotificationCompat.Builder(ApplicationContext, ServiceForegroundNotificationChannelId)
                                               .SetSmallIcon(serviceIcon)
                                               .SetContentTitle(contentTitle)
                                               .SetTicker(tickerText)
                                               .SetContentText(detailText)
                                               .SetContentIntent(pResultIntent)
                                               .SetPriority((int)NotificationPriority.Max)
                                               .Build();

            // Enlist this instance of the service as a foreground service
            StartForeground(AndroidLocalNotificationMgr.CommunicationServiceCode, note);
        }

        public override IBinder OnBind(Intent intent)
        {
            // The service is only started, never bound, so binding is refused.
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            IsRunning = true;

            // WhenAnyValue also emits the current value on subscription, so the first notification
            // is built without waiting for a change.
            _commService
                 .WhenAnyValue(x => x.IsConnected)
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Subscribe(OnConnectionStatusChanged)
                 .DisposeWith(_disposables);

            _commService.UserLoggedOff
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Subscribe(OnUserLogOff)
                   .DisposeWith(_disposables);

            _commService.StartService(forceReconnect: false);

            _androidConnectivityMgr = (ConnectivityManager)GetSystemService(ConnectivityService);

            _wifiConnectivityReceiver = new WifiChangeReceiver(this, _androidConnectivityMgr);
            _wifiConnectivityReceiver.Start();

            _wifiManager = (WifiManager)GetSystemService(WifiService);

            _wifiLock = _wifiManager.CreateWifiLock(WifiMode.FullHighPerf, Name);
            _wifiLock.Acquire();

            var pm = (PowerManager)GetSystemService(PowerService);

            _forceWakeUpLock = pm.NewWakeLock(WakeLockFlags.Partial, Name);
            // With reference counting off, the single Release in OnDestroy frees the lock however
            // many times it was acquired.
            _forceWakeUpLock.SetReferenceCounted(false);
            _forceWakeUpLock.Acquire();

            //Needed for Android Oreo devices
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);

                var channelDescription = AppResx.EventCommunicationServiceNotificationChannelName;
                var channel = new NotificationChannel(ServiceForegroundNotificationChannelId, channelDescription, NotificationImportance.Low);
                channel.SetShowBadge(false);
                notificationManager.CreateNotificationChannel(channel);
            }

            // Fires when the badge session's user changes; the handler switches the logged-in
            // account.
            ImprivataApi.Instance.UserChanged
                         .Subscribe(OnOsmUserChanged)
                         .DisposeWith(_disposables);

            ImprivataApi.Instance.ErrorDetected
                         .Subscribe(errorMsg => Log.Instance.LogToServer(errorMsg, EventLogSeverities.Error, EventLogTypes.App))
                         .DisposeWith(_disposables);

            //to resolve sync events when app is killed or terminated.
            var pendingEvents = Business.SettingsMgr.Instance.GetPendingEvents();
            // The flag is set before the events are replayed, so if the app restarts again while
            // events are still pending, the second start clears the list instead of notifying the
            // same events again.
            if (pendingEvents.Count > 0)
            {
                if (Business.SettingsMgr.Instance.IsAppRestartedForPendingEvents)
                {
                    Business.SettingsMgr.Instance.ResetEventsList();
                    Business.SettingsMgr.Instance.IsAppRestartedForPendingEvents = false;
                }
                else
                {
                    Business.SettingsMgr.Instance.IsAppRestartedForPendingEvents = true;

                    foreach (var eventId in pendingEvents)
                    {
                        // Ids that fail Guid.Parse throw here; ids with no stored event are
                        // skipped.
                        var evn = CareTouchProvider.Instance.GetEvent(Guid.Parse(eventId));
                        if (evn != null)
                            _commService.NotifyUserOfEvent(evn);
                    }

                    Business.SettingsMgr.Instance.ResetEventsList();
                }
            }
        }

        /// <summary>
        /// Runs on the main looper. It acts only when a user is logged in, a communication manager
        /// exists, and the badge user differs from the current one; the new credentials are applied
        /// and the connection is then restarted.
        /// </summary>
        private void OnOsmUserChanged(ImprivataUserCredentials credentials)
        {
            new Handler(MainLooper).Post(() =>
            {
                if (AuthenticationMgr.Instance.UserStatus != UserStatuses.LoggedOut && _commService.CommunicationMgr != null &&
                    !StringHelper.IsEqual(AuthenticationMgr.Instance.Username, credentials.Username.ToInsecureString()))
                {
                    _commService.ProcessManualRequest = true;

                    UserCredentials user = new()
                    {
                        Username = credentials.Username.ToInsecureString(),
                        Password = credentials.Password.ToInsecureString()
                    };

                    // Execute returns a lazy observable, so the empty Subscribe is what actually
                    // runs the command.
                    AuthenticationMgr.Instance.SetUserCredentialsCommand.Execute(user).Subscribe();
                    _commService.RestartConnection(true);
                }
            });
        }

        /// <summary>
        /// A null intent means the system recreated this sticky service. It is then treated as a
        /// device restart: the event is logged and sync data is handled as after a disconnect. The
        /// replacement intent carries DeviceRestarted, so the SSO branch below does not run for it.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Check if the service needs to be restarted after device was relaunched from USB/Charging mode
            if (intent == null || (!_commService.IsRunning && AuthenticationMgr.Instance.UserStatus != UserStatuses.LoggedOut))
            {
                intent = new Intent(this, typeof(AndroidForegroundService));
                intent.PutExtra("EventCommunicationService.ServiceRequestKey", (int)ServiceStatuses.DeviceRestarted);

                var evnLog = new EventLog(_logMgr.GetFormattedLog("Service restarted"))
                {
                    Severity = EventLogSeverities.Information
                };

                CareTouchProvider.Instance.StoreLog(evnLog);
                _commService.HandleSyncDataOnDisconnect();
                _commService.NotifyEachSyncedEvent = false;
            }
            // Only an explicit ProcessSSO request with an existing communication manager re-checks
            // the network and connection.
            if (intent.GetIntExtra("EventCommunicationService.ServiceRequestKey", -1) == (int)ServiceStatuses.ProcessSSO && _commService.CommunicationMgr != null)
            {
                VerifyNetworkAndConnection();
            }
            // Sticky asks Android to recreate the service after it is killed, which leads back to
            // the null-intent path above.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            IsRunning = false;

            // Ending the subscriptions first stops further connection updates from calling
            // StartForeground on a stopping service.
            _disposables.Dispose();
            StopForeground(true);

            _commService.StopService();

            _wifiConnectivityReceiver.Stop();
            _wifiConnectivityReceiver.Dispose();

            _wifiLock.Release();
            _wifiLock.Dispose();

            if (_forceWakeUpLock != null)
            {
                _forceWakeUpLock.Release();
                _forceWakeUpLock.Dispose();
            }

            base.OnDestroy();
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            // Called when the user swipes the app from recents; a restart of this service is
            // queued before the task goes away.
            DeviceRestartedReceiver.QueueStartService(this);
            base.OnTaskRemoved(rootIntent);
        }

        #endregion //ServiceBase overrides

        #region Other Events

        /// <summary>
        /// Connected shows the connected icon and text, or the demo-mode text when the manager
        /// reports demo mode; disconnected shows the disconnected set.
        /// </summary>
        private void OnConnectionStatusChanged(bool isConnected)
        {
            string tickerText;
            string detailText;
            int serviceIcon;
            if (isConnected)
            {
                _shouldWarnFailedWifiScan = true;
                tickerText = AppResx.EventCommunicationServiceTickerConnectedText;
                detailText = AppResx.EventCommunicationServiceTickerDetailsConnected;

                if (_commService.CommunicationMgr != null && _commService.CommunicationMgr.IsDemoMode)
                {
                    detailText = AppResx.EventCommunicationServiceTickerDetailsDemoMode;
                }

                serviceIcon = Resource.Drawable.ic_connected;
            }
            else
            {
                tickerText = AppResx.EventCommunicationServiceTickerDisconnectedText;
                detailText = AppResx.EventCommunicationServiceTickerDetailsDisconnected;
                serviceIcon = Resource.Drawable.ic_disconnected;
            }

            StartOrUpdateService(tickerText, detailText, serviceIcon);
        }

        /// <summary>
        /// Stops this service, then opens login with the log-off reason, if there is one, as an
        /// error extra.
        /// </summary>
        private void OnUserLogOff(string reason)
        {
            // Stop the Service
            var serviceIntent = new Intent(this, typeof(AndroidForegroundService));
            StopService(serviceIntent);

            // Open the Login Screen and show and error
            var resultIntent = new Intent(this, typeof(UserLoginActivity));
            if (!string.IsNullOrEmpty(reason))
            {
                resultIntent.PutExtra("IdentificationActivity.ReconnectErrorKey", reason);
            }

            // NewTask is required to start an activity from a service context; ClearTask drops
            // every activity already in the task, so the user cannot go back into a logged-in
            // screen.
            resultIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(resultIntent);
        }

        #endregion //Other Events
    }
}
