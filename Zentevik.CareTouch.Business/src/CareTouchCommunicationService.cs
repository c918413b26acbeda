using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography.X509Certificates;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Essentials;

namespace Zentevik.CareTouch.Business
{
    ///<summary>
    /// CareTouch Communication Service which is responsible for the communication between the backend server and the app 
    ///</summary>
    public class CareTouchCommunicationService : ReactiveObject, IComponentResolvable, IDisposable
    {

        ///<summary>
        /// Singleton instance for CareTouch Communication Service. DI container is used to resolve the object creation.
        ///</summary>
        public static CareTouchCommunicationService Instance { get { return _lazy.Value; } }

        private readonly ApplicationState _appState = ApplicationState.Instance;
        

        private readonly Subject<EventLockdownAccessResponse> _lockdownResponseReceived = new Subject<EventLockdownAccessResponse>();
        private readonly Subject<EventSettingsResponse> _settingsResponseReceived = new Subject<EventSettingsResponse>();
		private readonly Subject<EventUserSettingsResponse> _userSettingsResponseReceived = new Subject<EventUserSettingsResponse>();
		private readonly Subject<AudioSyncResponse> _audioSyncResponse = new Subject<AudioSyncResponse>();
		private readonly Subject<GetAudioFileResponse> _getAudioFileResponse = new Subject<GetAudioFileResponse>();
		private readonly Subject<EventAuthenticationResponse> _authenticationResponseReceived = new Subject<EventAuthenticationResponse>();
        private readonly Subject<ChangePasswordResponse> _changePasswordResponseReceived = new Subject<ChangePasswordResponse>();
        private readonly Subject<GetMyAssignmentsResponse> _assignmentsResponseReceived = new Subject<GetMyAssignmentsResponse>();
        private readonly Subject<GetAvailableDelegatesResponse> _availableDelegatesResponseReceived = new Subject<GetAvailableDelegatesResponse>();
        private readonly Subject<EventStatusUpdate> _eventStatusUpdateReceived = new Subject<EventStatusUpdate>();
		private readonly Subject<EventStatusResponse> _eventStatusResponseReceived = new Subject<EventStatusResponse>();
        private readonly Subject<GetUsersResponse> _getUsersResponseReceived = new Subject<GetUsersResponse>();
		private readonly Subject<ChatMessage> _chatMessageReceived = new Subject<ChatMessage>();
		private readonly Subject<ChatMessageUpdate> _chatMessageUpdateReceived = new Subject<ChatMessageUpdate>();
		private readonly Subject<GetProviderNoteLocationsResponse> _providerNoteLocationsReceived = new Subject<GetProviderNoteLocationsResponse>();
		private readonly Subject<TopologyResponse> _topologyResponseReceived = new Subject<TopologyResponse>();
		private readonly Subject<UnitInfoResponse> _unitInfoResponseReceived = new Subject<UnitInfoResponse>();
        private readonly Subject<BedInfoResponse> _bedInfoResponseReceived = new Subject<BedInfoResponse>();
        private readonly Subject<SyncMessagesResponse> _chatSyncResponseReceived = new Subject<SyncMessagesResponse>();
        private readonly Subject<SyncEventsResponse> _eventSyncResponseReceived = new Subject<SyncEventsResponse>();
        private readonly Subject<GroupDetailsResponse> _groupDetailsResponseReceived = new Subject<GroupDetailsResponse>();
		private readonly Subject<PatientEventsResponse> _patientEventsResponseReceived = new Subject<PatientEventsResponse>();
		private readonly Subject<StaffAssignmentsResponse> _staffAssignmentsResponseReceived = new Subject<StaffAssignmentsResponse>();
		private readonly Subject<LocationSettingsResponse> _locationSettingsResponseReceived = new Subject<LocationSettingsResponse>();
        private readonly Subject<NeolookVideoResponse> _neolookVideoResponseReceieved = new Subject<NeolookVideoResponse>();
        private readonly Subject<string> _sslPolicyErrorOccured = new Subject<string>();
        private readonly Subject<EventInfo> _eventInfoReceived = new Subject<EventInfo>();
        private readonly Subject<ConnectionUpdateArgs> _connectionStatusChanged = new Subject<ConnectionUpdateArgs>();
        private readonly Subject<string> _logOffSubject = new Subject<string>();

        /// <summary>
        /// Empty until the response to the initial settings request arrives.
        /// </summary>
        private EventSettingsResponse _currentSettings = new EventSettingsResponse();
        private bool _logFailedConnectionAttempt = true;
        private string _currentBedInfoRequest = string.Empty;
        private readonly BaseLocalNotificationManager _localNotificationMgr;
        private readonly CareTouchProvider _provider;
        private readonly LogMgr _logMgr;
        private readonly DbPurgeMgr _dbPurgeMgr;
		private readonly CareTouchCommunicationMgrFactory _commFactory;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly AuthenticationMgr _authMgr;
        private readonly ConnectionConfigurationMgr _connectionConfigMgr;
        private readonly object _serviceSubscribersLock = new object();
        private readonly object _syncDataLock = new object();
		private readonly SettingsMgr _settingsMgr;
        private readonly IRingtoneMgr _ringtoneMgr;
        private readonly IDeviceInfoHelper _deviceInfoHelper;
        private readonly IScheduler _mainScheduler;
        private readonly object _settingsRequestLock = new object();
        private ICommunicationMgr _communicationMgr;
        private ConnectionInfo _attemptedConnectionInfo;
		private UserCredentials _attemptedCredentials;
        private bool _isInitialSettingsSent;
        private int _serviceSubscribers;

        /// <summary>
        /// Indicates if a successful authentication is stored as a log entry.
        /// </summary>
	    public bool LogAuthenticationResult { get; set; } = true;

        /// <summary>
        /// The interface version of the server that the app communicates with.
        /// </summary>
        [Reactive]
        public virtual double ServerVersion { get; private set; }

        /// <summary>
        /// Indicates if the communications manager exists(socket is open).
        /// </summary>
        public virtual bool IsRunning { get; private set; }

	    /// <summary>
        /// Indicates if the connection to the server is currently open.
        /// </summary>
        [Reactive]
        public virtual bool IsConnected { get; private set; }

        /// <summary>
        /// Indicates if the current communication manager is running in demo mode.
        /// </summary>
        public bool IsDemoMode => _communicationMgr != null && _communicationMgr.IsDemoMode;

        /// <summary>
        /// Instance of the communication mgr to send/receive Data Communication Protocol messages.
        /// </summary>
		public ICommunicationMgr CommunicationMgr => _communicationMgr;

        /// <summary>
        /// Ringtone manager instance for notification sound control.
        /// </summary>
        public IRingtoneMgr RingtoneMgr => _ringtoneMgr;

        /// <summary>
        /// Notification manager for scheduling alarm and chat notifications.
        /// </summary>
        public BaseLocalNotificationManager NotificationMgr => _localNotificationMgr;

        /// <summary>
        /// Flag that indicates that event should be notified with a ringtone after synchronization removed out of date events.
        /// </summary>
	    public bool NotifyEachSyncedEvent { get; set; }

        /// <summary>
        /// Sent once as IsManualLogin by the next lockdown-triggered authentication, then reset to
        /// false.
        /// </summary>
        public bool ProcessManualRequest { get; set; }

        ///<summary>
        /// Observable subject that receives a Lockdown Access response from the backend server
        ///</summary>
        public IObservable<EventLockdownAccessResponse> LockdownResponseReceived => _lockdownResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Settings response from the backend server
        ///</summary>
        public IObservable<EventSettingsResponse> SettingsResponseReceived => _settingsResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a User Settings response from the backend server
        ///</summary>
        public IObservable<EventUserSettingsResponse> UserSettingsResponseReceived => _userSettingsResponseReceived.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that receives Audio Synchronization response from the backend server.
        /// </summary>
	    public IObservable<AudioSyncResponse> AudioSyncResponse => _audioSyncResponse.ObserveOn(_mainScheduler);
		/// <summary>
		/// Observable subject that receives requested audio file from the backend server.
		/// </summary>
		public IObservable<GetAudioFileResponse> GetAudioFileResponse => _getAudioFileResponse.ObserveOn(_mainScheduler);
		///<summary>
		/// Observable subject that receives an Authentication response from the backend server
		///</summary>
		public IObservable<EventAuthenticationResponse> AuthenticationResponseReceived => _authenticationResponseReceived.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that receives a Change Password response from the backend server
        /// </summary>
        public virtual IObservable<ChangePasswordResponse> ChangePasswordResponseReceived => _changePasswordResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Variant of Authentication Response Received used in background processing such as updating push notification tokens for push mode or from 
        /// care target connections.
        ///</summary>
        public IObservable<EventAuthenticationResponse> AuthenticationResponseBackgroundReceived => _authenticationResponseReceived.ObserveOn(RxApp.TaskpoolScheduler);
        ///<summary>
        /// Observable subject that receives a Get Assignments response from the backend server
        ///</summary>
        public virtual IObservable<GetMyAssignmentsResponse> AssignmentsResponseReceived => _assignmentsResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives an Available Delegates response from the backend server
        ///</summary>
        public IObservable<GetAvailableDelegatesResponse> AvailableDelegatesResponseReceived => _availableDelegatesResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives an Event Status Update message from the backend server
        ///</summary>
        public IObservable<EventStatusUpdate> EventStatusUpdateReceived => _eventStatusUpdateReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives an Event Status Response from the backend server
        ///</summary>
        public IObservable<EventStatusResponse> EventStatusResponseReceived => _eventStatusResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Get Users response from the backend server
        ///</summary>
        public IObservable<GetUsersResponse> GetUsersResponseReceived => _getUsersResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Chat Message from the backend server
        ///</summary>
        public IObservable<ChatMessage> ChatMessageReceived => _chatMessageReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Chat Message Update(sent and received) from the backend server
        ///</summary>
        public IObservable<ChatMessageUpdate> ChatMessageUpdateReceived => _chatMessageUpdateReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Provider Note Locations response from the backend server
        ///</summary>
        public IObservable<GetProviderNoteLocationsResponse> ProviderNoteLocationsReceived => _providerNoteLocationsReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Topology response from the backend server
        ///</summary>
        public IObservable<TopologyResponse> TopologyResponseReceived => _topologyResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Unit Info response from the backend server
        ///</summary>
        public IObservable<UnitInfoResponse> UnitInfoResponseReceived => _unitInfoResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Bed Info response from the backend server
        ///</summary>
        public virtual IObservable<BedInfoResponse> BedInfoResponseReceived => _bedInfoResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Chat Message Sync response from the backend server
        ///</summary>
        public IObservable<SyncMessagesResponse> ChatSyncResponseReceived => _chatSyncResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives an Event Sync response from the backend server
        ///</summary>
        public IObservable<SyncEventsResponse> EventSyncResponseReceived => _eventSyncResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Group Details response from the backend server
        ///</summary>
        public IObservable<GroupDetailsResponse> GroupDetailsResponseReceived => _groupDetailsResponseReceived.ObserveOn(_mainScheduler);
        ///<summary>
        /// Observable subject that receives a Patient Events response from the backend server
        ///</summary>
        public virtual IObservable<PatientEventsResponse> PatientEventsResponseReceived => _patientEventsResponseReceived.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that receives a Staff Assignments response from the backend server.
        /// </summary>
        public virtual IObservable<StaffAssignmentsResponse> StaffAssignmentsResponseReceived => _staffAssignmentsResponseReceived.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that receives a Location Settings response from the backend server.
        /// </summary>
		public virtual IObservable<LocationSettingsResponse> LocationSettingsResponseReceived => _locationSettingsResponseReceived.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that receives a Neolook response from the backend server.
        /// </summary>
        public virtual IObservable<NeolookVideoResponse> NeolookVideoResponseReceived => _neolookVideoResponseReceieved.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that broadcasts the SLL Policy Error received.
        /// </summary>
        public virtual IObservable<string> SslPolicyErrorOccured => _sslPolicyErrorOccured.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that broadcasts the Connection Status Change.
        /// </summary>
        public IObservable<ConnectionUpdateArgs> ConnectionStatusChanged => _connectionStatusChanged.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that broadcasts the events to the Patient Monitoring Service.
        /// </summary>
        public virtual IObservable<EventInfo> EventInfoReceived => _eventInfoReceived.ObserveOn(_mainScheduler);
        /// <summary>
        /// Observable subject that broadcasts the events to the background running Patient Monitoring Service.
        /// </summary>
        public virtual IObservable<EventInfo> EventInfoBackgroundReceived => _eventInfoReceived.ObserveOn(RxApp.TaskpoolScheduler);
        /// <summary>
        /// Observable subject that warns the app of logoff. User clean-up functions can subscribe to this instead of being called directly from this service.
        /// </summary>
        public IObservable<string> UserLoggedOff => _logOffSubject.AsObservable();

        private static readonly Lazy<CareTouchCommunicationService> _lazy = new Lazy<CareTouchCommunicationService>(()=>ComponentResolver.Resolve<CareTouchCommunicationService>());

        /// <summary>
        /// Contructor used by the component resolver to create singleton instance. Calling the property Instance will create a new communication service if called for the first time/not created at the start of the core app.
        /// </summary>
        public CareTouchCommunicationService() : this(new CareTouchCommunicationMgrFactory(),RxApp.MainThreadScheduler, new DbPurgeMgr(), AuthenticationMgr.Instance, LogMgr.Instance, ConnectionConfigurationMgr.Instance, CareTouchProvider.Instance, SettingsMgr.Instance, ComponentResolver.ResolveInterface<BaseLocalNotificationManager>(), ComponentResolver.ResolveInterface<IRingtoneMgr>(), ComponentResolver.ResolveInterface<IDeviceInfoHelper>()) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CareTouchCommunicationService"/> class.
        /// </summary>
        /// <param name="factory">Factory used to create communication manager objects</param>
        /// <param name="mainScheduler">Scheduler used to send messages to subscribers.</param>
        /// <param name="dbPurgeMgr">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="authenticationMgr">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="logMgr">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="connectionConfig">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="provider">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="settingsMgr">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="notificationMgr">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="ringtoneMgr">Parameter reserved for tablet/other code not using dependency injection</param>
        /// <param name="deviceInfo">Parameter reserved for tablet/other code not using dependency injection</param>
        public CareTouchCommunicationService(CareTouchCommunicationMgrFactory factory, IScheduler mainScheduler,
			DbPurgeMgr dbPurgeMgr, AuthenticationMgr authenticationMgr,
			LogMgr logMgr, ConnectionConfigurationMgr connectionConfig, CareTouchProvider provider,
			SettingsMgr settingsMgr, BaseLocalNotificationManager notificationMgr, IRingtoneMgr ringtoneMgr,
			IDeviceInfoHelper deviceInfo)
		{
		    _commFactory = factory;
            _mainScheduler = mainScheduler;
            _authMgr = authenticationMgr;
            _dbPurgeMgr = dbPurgeMgr;
            _logMgr = logMgr;
            _connectionConfigMgr = connectionConfig;
            _localNotificationMgr = notificationMgr;
            _ringtoneMgr = ringtoneMgr;
            _deviceInfoHelper = deviceInfo;

            _provider = provider;
		    _settingsMgr = settingsMgr;

            // The stored version decides the transport and request formats until a lockdown
            // response reports the current one.
            ServerVersion = _provider.GetServerInterfaceVersion();

            // WhenAnyValue emits the current value on subscribe, so RestartConnection runs once
            // during construction. With no subscribers and no force it does nothing. Every later
            // change to the primary connection restarts the socket.
            _connectionConfigMgr.WhenAnyValue(x => x.PrimaryConnectionInfo).Subscribe(x => RestartConnection()).DisposeWith(_disposables);
            // Any status other than Authenticated drops credentials from AttemptAuthentication.
            // They are only persisted when the authentication response arrives on the same
            // connection.
            _connectionStatusChanged.Subscribe((ConnectionUpdateArgs x) =>
            {
	            if (x.Status != ConnectionStatuses.Authenticated)
	            {
		            _attemptedCredentials = null;
	            }
            }).DisposeWith(_disposables);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _settingsMgr.WhenAnyValue(x => x.PushToken).Where(token => !string.IsNullOrEmpty(token)).Subscribe((updatedToken) =>
                {
                    // Shares this lock with the initial settings request in
                    // ProcessLockdownResponse. A token that arrives before that request goes out
                    // is carried inside it. A token that arrives later is sent as a separate
                    // Write. It is never sent twice and never dropped while connected.
                    lock (_settingsRequestLock)
                    {
                        if (_isInitialSettingsSent)
                        {
                            EventSettingsRequest settingsRequest = new EventSettingsRequest();
                            settingsRequest.RequestType = SettingsRequestType.Write;
                            settingsRequest.Platform = MobileDeviceTypes.iOS;
                            settingsRequest.DeviceSettings.Add(DeviceSettings.PushToken, updatedToken);
                            SendMessage(settingsRequest);
                        }
                    }
                }).DisposeWith(_disposables);
            }
        }

        private EventSettingsRequest CreateInitialSettingsRequest()
        {
            // The request id must stay "GlobalSettingsRequest". OnMessageReceived only adopts a
            // settings response as _currentSettings when its RequestId matches this text.
            var request = new EventSettingsRequest("GlobalSettingsRequest")
            {
                RequestType = SettingsRequestType.Read
            };
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                request.Platform = MobileDeviceTypes.Android;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                request.Platform = MobileDeviceTypes.iOS;
                request.DeviceSettings.Add(DeviceSettings.PushToken, _settingsMgr.PushToken);
            }
            var devieId = _deviceInfoHelper.GetDeviceUniqueId();
            request.DeviceSettings.Add(DeviceSettings.DeviceID, devieId);
            request.DeviceSettings.Add(DeviceSettings.Version, DeviceInfo.VersionString);
            request.DeviceSettings.Add(DeviceSettings.Type, string.Format("{0} {1}", DeviceInfo.Manufacturer, DeviceInfo.Model));

            return request;
        }

        private EventAuthenticationRequest CreateAuthenticationRequest(string username, string password, bool isManualLogin)
        {
            var authRequest = new EventAuthenticationRequest();
			// Interface versions below 6.0 expect device details and Version 1.1 in the
			// authentication request. From 6.0 on, these travel in the initial settings request
			// instead.
			if (ServerVersion < 6.0)
            {
                authRequest.Version = 1.1; // required by old versions of the interface
                authRequest.OSVersion = DeviceInfo.VersionString;
                authRequest.DeviceModel = string.Format("{0} {1}", DeviceInfo.Manufacturer, DeviceInfo.Model);
                authRequest.PhoneNumber = _deviceInfoHelper.GetPhoneNumber();
                authRequest.DeviceId = _deviceInfoHelper.GetDeviceUniqueId();
            }
            authRequest.Username = username;
            authRequest.Password = password;
            authRequest.IsManualLogin = isManualLogin;

            return authRequest;
        }

        /// <summary>
        /// On failure the user is logged off with the server's result text as the automatic-logoff
        /// reason.
        /// </summary>
        private void ProcessAuthenticationResponse(EventAuthenticationResponse authResponse)
        {
            if (authResponse.Result.Result == EventResults.Success)
            {
                if (ServerVersion >= 6.0)
                {
                    // A server sequence counter below any locally tracked or stored sequence means
                    // the local data belongs to another user or server state. That data is cleared
                    // before syncing.
                    if (authResponse.CurrentNumericId < _provider.GetLastEventSequenceId() ||
                        authResponse.CurrentNumericId < _provider.GetLastChatMessageSequenceId() ||
                        authResponse.CurrentNumericId < _provider.GetStoredLastEventSequenceId() ||
                        authResponse.CurrentNumericId < _provider.GetStoredLastMessageSequenceId())
                    {
                        _provider.ClearSettingsForNewUser();
                    }
                }
                // If we need to log the authentication, do so now
                if (LogAuthenticationResult)
                {
                    string authLog;
                    if (ServerVersion >= CareTouchInterfaceInfo.PIC_4_1)
                    {
                        authLog = _logMgr.GetFormattedLog("Authenticated against server over secure connection");
                    }
                    else
                    {
                        authLog = _logMgr.GetFormattedLog("Authenticated against server");
                    }
                    EventLog authEvt = new EventLog(authLog)
                    {
                        Severity = EventLogSeverities.Info
                    };
                    _provider.StoreLog(authEvt);
                }
                // Send any stored log entries
                _logMgr.SendAllStoredEntries();

                // Read and clear before executing, so the attempted credentials are applied at
                // most once, and only after a successful response.
                var credentials = _attemptedCredentials;
                _attemptedCredentials = null;
                if (credentials != null)
                {
                    _authMgr.SetUserCredentialsCommand.Execute(credentials).Subscribe();
                }
                _authMgr.ProcessAuthenticationResponseCommand.Execute(authResponse).Subscribe();

                // Runs after the auth manager has processed the response, so the sync requests go
                // out only on an authenticated session.
                HandleSyncDataOnReconnect();
            }
            else
            {
	            Logoff(false, authResponse.Result.ResultText);
            }
        }

        private void ProcessConnectionEstablished()
        {
            // Clear and disable any active disconnect event
            if (_appState.DisconnectEventId != Guid.Empty)
            {
                // The disconnect alarm is silenced and made historic once authenticated again.
                // DisconnectEventId keeps its value.
                _ringtoneMgr.StopRingtone(_appState.DisconnectEventId);
                _provider.SetHistoric(_appState.DisconnectEventId, true);
            }
            IsConnected = true;
            // Re-arms logging of the first failed connect after the next loss.
            _logFailedConnectionAttempt = true;
        }

        private void ProcessConnectionLost(ConnectionUpdateArgs args)
        {
            IsConnected = false;
            // Logged-off users get no resync point and no log entry for a lost connection.
            if (_authMgr.UserStatus != UserStatuses.Logoff)
            {
	            HandleSyncDataOnDisconnect();

                // Log the lost connection if logged in
	            string logMessage;
	            if (args.Reason == ConnectionCloseReasons.TimedOut)
	            {
		            logMessage = "No data received from server within configured interval.";
	            }
	            else
	            {
		            logMessage = $"Connection to the server lost. Socket Error = {args.SocketError}.";
                }

	            if (_authMgr.UserStatus == UserStatuses.Busy)
	            {
		            logMessage += " User Busy.";
	            }

                _logMgr.LogToServer(logMessage, EventLogSeverities.Warning, EventLogTypes.DevelopmentError);
	            _logMgr.LogInternally(logMessage, EventLogSeverities.Warning);
            }
        }

        private void ProcessFailedToConnect(ConnectionUpdateArgs args)
        {
            // Only the first failure in a row is logged. ProcessConnectionEstablished re-arms it.
            if (_logFailedConnectionAttempt)
            {
                _logMgr.LogToServer($"Failed to connect to the server. Socket Error = {args.SocketError}",
                  EventLogSeverities.Warning, EventLogTypes.DevelopmentError);
                _logFailedConnectionAttempt = false; //only the first one is logged
            }
        }

        private void HandleSyncDataOnReconnect()
        {
			if (ServerVersion >= 6.0)
            {
                // For 6.0 and later unit interface versions, request all events after current high value
                var lastEventSequence = _provider.GetStoredLastEventSequenceId();
                // -1 means no sync point was recorded, so no catch-up request is sent for that
                // stream.
                if (lastEventSequence != -1)
                {
                    GenericRequest syncRequest = new GenericRequest();
                    syncRequest.RequestType = GenericRequestTypes.GetEventsSinceSequenceId;
                    syncRequest.NumericId = lastEventSequence;
                    SendMessage(syncRequest);
                }
                // For 6.0+ unit interface versions, request all events after current high value for chat messages
                var lastMessageSequence = _provider.GetStoredLastMessageSequenceId();
                if (lastMessageSequence != -1)
                {
                    GenericRequest syncRequest = new GenericRequest();
                    syncRequest.RequestType = GenericRequestTypes.GetMessagesSinceSequenceId;
                    syncRequest.NumericId = lastMessageSequence;
                    SendMessage(syncRequest);
                }
            }
        }

        private void ProcessEventInfo(EventInfo eventInfo)
        {
            // Detail lookups for review are only flagged and returned. They are not stored, not
            // confirmed as delivered and not notified, but OnMessageReceived still publishes them.
            if (StringHelper.IsEqual(eventInfo.RequestId, "GetAlarmFullDetailsRequest") ||
                    StringHelper.IsEqual(eventInfo.RequestId, "GetPatientReviewEventDetailsRequest") ||
                        StringHelper.IsEqual(eventInfo.RequestId, "GetAppToAppAlarmDetailsRequest"))
            {
                eventInfo.IsReviewOnly = true;
                return;
            }
            _provider.StoreEvent(eventInfo);

            // Explicit detail requests are stored but neither confirmed as delivered nor rung.
            if (StringHelper.IsEqual(eventInfo.RequestId, "GenericRequestGetEventDetails"))
                return;

            // The locally generated disconnect alarm is unknown to the server, so no Delivered
            // update is sent for it.
            if (eventInfo.EventId != _appState.DisconnectEventId)
            {
                EventStatusUpdate message = EventMessageHelper.CreateEventUpdateRequest(EventActions.Delivered, eventInfo.EventId);
                SendMessage(message);
            }
            NotifyUserOfEvent(eventInfo);

        }

        private void ProcessLockdownResponse(EventLockdownAccessResponse lockdownResponse)
        {
            // Result code 1110 is accepted exactly like Success.
            if (lockdownResponse.Result.Result == EventResults.Success || (int)lockdownResponse.Result.Result == 1110)
            {
                ConnectionInfo currentConnectionInfo = _connectionConfigMgr.PrimaryConnectionInfo; // current known connection
				ConnectionInfo newConnectionInfo = new ConnectionInfo() //current actual connection
				{
                    ConnectionType = ConnectionInfoType.DirectUnitCommunication,
                    Hostname = _communicationMgr.Hostname,
                    Port = _communicationMgr.Port
                };
                // The socket reached a host or port other than the stored primary, so it is
                // treated as a new server. Stored credentials are replaced with empty ones, custom
                // ringtones are deleted and the monitoring host is adjusted before the new primary
                // is saved.
                if (!currentConnectionInfo.Equals(newConnectionInfo))
                {
	                _authMgr.SetUserCredentialsCommand.Execute(new UserCredentials()).Subscribe();
                    _ringtoneMgr.DeleteAllCustomRingtones();
                    // Reset monitoring host if coming from dedicated care target or non-demo unit interface
                    if (StringHelper.IsEqual(newConnectionInfo.Hostname, "demo"))
                    {
                        _connectionConfigMgr.UpdatePatientMonitoringHost("mcgdemo");
                    }
                    else
                    {
                        CareTouchProvider.Instance.GetPatientMonitoringEndpoint(out var hostName, out var port);
                        if (StringHelper.IsEqual(hostName, "mcgdemo"))
                        {
                            _connectionConfigMgr.UpdatePatientMonitoringHost(string.Empty);
                        }
                    }
                    _connectionConfigMgr.SetPrimaryConnectionDetails(newConnectionInfo);
                }
                // Stored so the next StartService picks the transport from the real version.
                // Example: stored 7.0 means a plain socket; if this response says 7.1, TLS is used
                // only from the next connection.
                _provider.StoreServerInterfaceVersion(lockdownResponse.ServerVersion);
                // Set before the requests below, so CreateAuthenticationRequest formats for the
                // version just reported.
                ServerVersion = lockdownResponse.ServerVersion;
                
                lock (_settingsRequestLock)
                {
                    var settingsRequest = CreateInitialSettingsRequest();
                    SendMessage(settingsRequest);
                    _isInitialSettingsSent = true;
                }
                
                // Automatic re-login with stored credentials after every lockdown unless the user
                // is logged off. ProcessManualRequest is consumed by exactly one such request.
                if (_authMgr.UserStatus != UserStatuses.Logoff)
                {
                    var credentials = AuthenticationMgr.Instance.GetCredentials();
                    var authenticationRequest = CreateAuthenticationRequest(credentials.Username, credentials.Password,
                        ProcessManualRequest);
                    SendMessage(authenticationRequest);
                    ProcessManualRequest = false;
                }
            }
            else
            {
				Logoff(false, lockdownResponse.Result.ResultText);
            }
        }

        private void ProcessUserSettingsResponse(EventUserSettingsResponse userSettings)
        {
            // Only change historic status if the status is logged off,
            // otherwise these will be taken care of in the response from the CDS
            // AND If the user is not status stored as delegate or delegator.
            if ((userSettings.Delegate == null || userSettings.Delegate.Id == Guid.Empty) &&
                (userSettings.Delegator == null || userSettings.Delegator.Id == Guid.Empty))
            {
                GuidList settingsToChange = new GuidList();
                foreach (var entry in _provider.GetCurrentEvents(false))
                {
                    if (entry.Kind == EventKinds.Assignments)
                        settingsToChange.Add(entry.EventId);
                }
                if (settingsToChange.Count != 0)
                {
                    _provider.SetHistoric(settingsToChange, false);
                }
            }
            // A server-side logoff status logs off locally with no reason, so no disconnect sound
            // plays.
            if (userSettings.UserStatus == UserStatuses.Logoff)
            {
                Logoff();
            }
            else
            {
                _authMgr.SetUserSettingsCommand.Execute(userSettings).Subscribe();
            }
        }

        private void ProcessEventStatusUpdate(EventStatusUpdate statusUpdate)
        {
            _provider.StoreEventStatusUpdate(statusUpdate, _currentSettings);

            switch (statusUpdate.Action)
            {
                // These actions end the alarm for this user, so ringing and its notification stop.
                case EventActions.Acknowledged:
                case EventActions.Cancelled:
                case EventActions.Accepted:
                case EventActions.Completed:
                case EventActions.Ended:
                    _ringtoneMgr.StopRingtone(statusUpdate.EventId);
                    _localNotificationMgr.ClearLocalNotification(LocalNotificationTypes.Alarm, statusUpdate.EventId);
                    break;
                default:
                    break;
            }
        }

        private void ProcessEventStatusResponse(EventStatusResponse statusResponse)
        {
            if (statusResponse.Result.Result == EventResults.Success)
            {
                _provider.StoreEventStatusResponse(statusResponse);
            }
        }

        private void ProcessUsersResponse(GetUsersResponse usersResponse)
        {
            if (usersResponse.Result.Result == EventResults.Success)
            {
                // AllUsers replaces the whole user store. SelectedUsers is stored through
                // MethodHelper.AsyncInvoke and skips the store below.
                if (usersResponse.RequestType == UsersRequestTypes.AllUsers)
                {
                    _provider.DeleteAllUsers();
                }

                if (usersResponse.RequestType == UsersRequestTypes.SelectedUsers)
                {
                    // fix for dcp error from not locally storing a user that might have been deleted from the system, but the dcp message directly references sender id
                    MethodHelper.AsyncInvoke(() => _provider.StoreUsers(usersResponse.Users));
                    return;
                }

                _provider.StoreUsers(usersResponse.Users);
            }
        }

        private void ProcessChatMessageUpdate(ChatMessageUpdate messageUpdate)
        {
            // Received updates only advance messages still marked Sent. Read or unknown messages
            // are left alone.
            if (messageUpdate.UpdateType == MessageStatuses.Received)
            {
                //we only need to update the sender that we have received it, if the message has not yet been read...
                ChatMessage currentMessage = _provider.GetMessage(messageUpdate.Id);
                if (currentMessage != null && currentMessage.Status == MessageStatuses.Sent)
                {
                    if (messageUpdate.GroupId != Guid.Empty)
                    {
                        currentMessage.ConversationId = messageUpdate.GroupId;
                    }
                    currentMessage.Status = MessageStatuses.Received;
                    currentMessage.DateTime = messageUpdate.DateTime;
                    // -1 means the server gave no sequence, so a local one is assigned.
                    if (messageUpdate.SequenceId != -1)
                    {
                        currentMessage.SequenceId = messageUpdate.SequenceId;
                    }
                    else
                    {
                        currentMessage.SequenceId = _provider.GetNextSequenceId();
                    }
                    _provider.StoreChatMessage(ref currentMessage, _authMgr.UserId);
                    if (currentMessage.ContentType == MessageContentTypes.Event || currentMessage.ContentType == MessageContentTypes.ProviderNote)
                    {
                        // Event attachments and provider notes are Base64 serialized events. They are
                        // stored with the receipt time as event time.
                        var messageObj = Singleton.Parser.GetEventObject(Convert.FromBase64String(currentMessage.Content), out var ex) as EventInfo;
                        if (messageObj != null)
                        {
                            messageObj.EventTime = messageUpdate.DateTime;
                            _provider.StoreEvent(messageObj);
                        }
                    }
                }
            }
            else
            {
                //everything is for <6.0 unit interface compatibility
                if (ServerVersion < 6.0)
                {
                    _provider.UpdateChatMessageStatus(messageUpdate.MessageIds, messageUpdate.UpdateType);
                }
                else
                {
                    _provider.StoreChatMessageUpdate(messageUpdate);
                }
            }
        }

        private void ProcessChatMessage(ChatMessage chatMessage)
        {
            // Incoming messages are marked Read on arrival, and a Read update is sent to the
            // sender below.
            chatMessage.Status = MessageStatuses.Read;
            if (chatMessage.SequenceId == -1)
            {
                chatMessage.SequenceId = _provider.GetNextSequenceId();
            }
            if (chatMessage.ContentType == MessageContentTypes.Event || chatMessage.ContentType == MessageContentTypes.ProviderNote)
            {
                var messageObj = Singleton.Parser.GetEventObject(Convert.FromBase64String(chatMessage.Content), out var ex) as EventInfo;
                if (messageObj != null)
                {
                    messageObj.EventTime = chatMessage.DateTime;
                    _provider.StoreEvent(messageObj);
                    chatMessage.AttachedProviderNoteId = messageObj.EventId;

                    EventStatusUpdate update =
                        EventMessageHelper.CreateEventUpdateRequest(EventActions.Delivered, messageObj.EventId);
                    SendMessage(update);
                }
            }

            if (ServerVersion >= 6.0)
            {
                // If a chat message is received but the conversation it belongs to doesn't exist
                // then a request for it from the server is made.
                if (_provider.GetConversationDetails(chatMessage.ConversationId, _authMgr.UserId) == null)
                {
                    GenericRequest groupRequest = new GenericRequest();
                    groupRequest.RequestType = GenericRequestTypes.GetConversationGroup;
                    groupRequest.Id = chatMessage.ConversationId;
                    SendMessage(groupRequest);
                }
            }

            // Stores the message in the local DB
            if (_provider.StoreChatMessage(ref chatMessage, _authMgr.UserId) == false)
            {
                // Below 6.0 a failed store means an unknown group. Its users, minus this user, are
                // requested.
                if (ServerVersion < 6.0)
                {
                    //unit detected unknown chat group, make a request with the needed users
                    GuidList recipientList = EventMessageHelper.GetConversationGroup(chatMessage, true);
                    recipientList.Remove(_authMgr.UserId); //remove our id

                    GetUsersRequest usersRequest = new GetUsersRequest();
                    usersRequest.RequestType = UsersRequestTypes.GroupUsers;
                    usersRequest.SelectedUsers = recipientList;
                    SendMessage(usersRequest);
                }
            }


            // Send the Message Update back to the sender
            var messageUpdate = new ChatMessageUpdate();
            messageUpdate.Id = chatMessage.Id;
            messageUpdate.UpdateType = MessageStatuses.Read;
            // Below 6.0 the update goes to the sender only with Version 1.0. From 6.0 it is sent
            // from this user to the whole group.
            if (ServerVersion < 6.0)
            {
                messageUpdate.Version = 1.0;
                messageUpdate.SenderId = chatMessage.SenderId;
            }
            else
            {
                messageUpdate.SenderId = _authMgr.UserId;
                messageUpdate.RecipientIds = EventMessageHelper.GetConversationGroup(chatMessage, false);
                // A single-message update only once a message sync point exists.
                messageUpdate.IsSingleMessageUpdate = (_provider.GetStoredLastMessageSequenceId() != -1);
            }
            messageUpdate.GroupId = chatMessage.ConversationId;
            SendMessage(messageUpdate);

            //Create a notification if necessary
            _localNotificationMgr.CreateChatMessageNotification(chatMessage);
        }

        /// <summary>
        /// Stores synced chats under the sync lock, then requests unknown groups and sends one Read
        /// update per conversation.
        /// </summary>
        private void ProcessChatMessageSync(SyncMessagesResponse syncedMessages)
        {
            Dictionary<Guid, ChatMessage> unreadMessagesPerConversation;
            lock (_syncDataLock)
            {
                unreadMessagesPerConversation = _provider.StoreSyncedChatMessages(syncedMessages);
            }

            var allConversationIds = _provider.GetAllConversationIds();
            var unknownConversationIds = unreadMessagesPerConversation.Keys.Except(allConversationIds);
            foreach (var conversationId in unknownConversationIds)
            {
                GenericRequest groupRequest = new GenericRequest();
                groupRequest.RequestType = GenericRequestTypes.GetConversationGroup;
                groupRequest.Id = conversationId;
                SendMessage(groupRequest);
            }

            // Send message update to sender for each new chat message
            foreach (var entry in unreadMessagesPerConversation)
            {
                var update = new ChatMessageUpdate();
                update.DateTime = entry.Value.DateTime;
                update.Id = entry.Value.Id;
                update.SenderId = _authMgr.UserId;
                update.GroupId = entry.Key;
                update.UpdateType = MessageStatuses.Read;
                // Recipients are the other members plus the sender, without this user.
                update.RecipientIds.AddRange(entry.Value.Recipients);
                update.RecipientIds.Add(entry.Value.SenderId);
                update.RecipientIds.Remove(_authMgr.UserId);
                SendMessage(update);
            }

            // Update displayed notifications to remove chat messages that are now read (if app is running)
            _localNotificationMgr.UpdateDisplayedChatNotificationsFromSync(syncedMessages);
        }

	    private void ProcessEventsSync(SyncEventsResponse syncedEvents)
	    {
	        // Stores synced events under the sync lock, rings or plays a sync sound, then confirms
	        // all remaining active events as delivered in one message. An empty list gives no
	        // sound and no update.
	        EventInfoList activeEventsList;
            lock (_syncDataLock)
            {
                bool isAutoRemoveEndedEvents = EventMessageHelper.IsAutoRemoveEndedEvents(_currentSettings);
                activeEventsList = _provider.StoreSyncedEvents(syncedEvents, isAutoRemoveEndedEvents);
            }

            //Filtering is a local execution by each event channel/end part. For 1:1 mapping between interface and app only events that are not ended are relevant to be notified to the users, Care/Focus target have more flexible calendate mappings
            _localNotificationMgr.FilterSyncedEvents(ref activeEventsList);
            
            if (activeEventsList.Count > 0)
            {
                // Individual ringing is Android only and only after a disconnect. Only active or
                // Lab events ring.
                if (NotifyEachSyncedEvent && DeviceInfo.Platform == DevicePlatform.Android)
                {
                    foreach (var evt in activeEventsList)
                    {
                        if (evt.IsActiveEvent || evt.Kind == EventKinds.Lab)
                        {
                            NotifyUserOfEvent(evt);
                        }
                    }
                }
                else
                {
                    _ringtoneMgr.PlaySyncedDataSound();
                }
                GuidList idList = new GuidList();
                idList.AddRange(activeEventsList.Select(x => x.EventId));
                EventStatusUpdate updateRequest = EventMessageHelper.CreateEventUpdateRequest(EventActions.Delivered, idList);
                SendMessage(updateRequest);
            }

        }
        /// <summary>
        /// Handlers are detached before disposal so late callbacks from the old manager cannot
        /// reach this service. Dispose runs asynchronously. The subscriber count is not touched.
        /// </summary>
        private void CloseConnections()
        {
            if (_communicationMgr != null)
            {
                _communicationMgr.MessageReceived -= OnMessageReceived;
                _communicationMgr.ConnectionStatusChanged -= OnConnectionStatusChanged;
                _communicationMgr.DisconnectNotificationAnnounced -= OnAnnouncedDisconnectEvent;
                _communicationMgr.InvalidMessageReceived -= OnInvalidMessageReceived;
                _communicationMgr.SllPolicyErrorOccurred -= OnSslError;
                
                MethodHelper.AsyncInvoke(_communicationMgr.Dispose);
                _communicationMgr = null;
            }
            IsConnected = false;
            // Reset so the next lockdown resends the initial settings, and push token writes are
            // held until then.
            _isInitialSettingsSent = false;
        }

        private void OnSslError(object sender, GenericEventArgs<X509Certificate, SslPolicyErrors, X509Chain> args)
        {
            // For chain errors with status entries, the first chain status replaces the policy
            // text.
            string errorMessage = $"Policy Error : {args.Object2}";
            var chainStatus = args.Object3.ChainStatus;
            if (args.Object2 == SslPolicyErrors.RemoteCertificateChainErrors && chainStatus.Length != 0)
            {
                errorMessage = $"Chain Status : {chainStatus.First().Status}";
            }
            _logMgr.LogInternally("SSL Error - " + errorMessage, EventLogSeverities.Error);

            var logOffMessage = AppResx.ErrorSllPolicy + Environment.NewLine + errorMessage;
            // Logs off before publishing, so subscribers see the user already logged off.
            Logoff(false, logOffMessage);
            _sslPolicyErrorOccured.OnNext(logOffMessage);
        }

	    /// <summary>
        /// Starts the service usually called on startup.
        /// </summary>
        /// <param name="forceReconnect">Option to force a reconnection.</param>
        public void StartService(bool forceReconnect = false)
        {
            // A pending AttemptPrimaryConnection target is used once in place of the stored
            // primary.
            lock (_serviceSubscribersLock)
            {
                var connectionInfo = _connectionConfigMgr.PrimaryConnectionInfo;
                if (_attemptedConnectionInfo != null)
                {
                    connectionInfo = _attemptedConnectionInfo;
                    _attemptedConnectionInfo = null;
                }
                // Connection types other than direct unit or transponder need no socket. Any
                // socket is closed, but the call still counts as a subscriber and must be paired
                // with StopService.
                if (!connectionInfo.ConnectionType.IsOneOf(ConnectionInfoType.DirectUnitCommunication, ConnectionInfoType.CareTransponder))
                {
                    CloseConnections();
                    _serviceSubscribers++;
                    return;
                }
                // An existing manager is reused unless forced or the host or port changed. Host
                // names compare through StringHelper.IsEqual.
                if (_communicationMgr == null || forceReconnect || !StringHelper.IsEqual(_communicationMgr.Hostname, connectionInfo.Hostname) ||
                    _communicationMgr.Port != connectionInfo.Port)
                {
                    CloseConnections();
                    IsRunning = true;
                    // The transport is chosen from the last known server version, which is loaded
                    // from storage at construction and updated by each lockdown response.
                    bool isSecure = (ServerVersion >= CareTouchInterfaceInfo.PIC_4_1);
                    _communicationMgr = _commFactory.Create(connectionInfo.Hostname, connectionInfo.Port, isSecure);

                    _communicationMgr.MessageReceived += OnMessageReceived;
                    _communicationMgr.ConnectionStatusChanged += OnConnectionStatusChanged;
                    _communicationMgr.DisconnectNotificationAnnounced += OnAnnouncedDisconnectEvent;
                    _communicationMgr.InvalidMessageReceived += OnInvalidMessageReceived;
                    _communicationMgr.SllPolicyErrorOccurred += OnSslError;
                    _communicationMgr.Start();
                    _dbPurgeMgr.StartPurging();
                }
                // Counted on every call, including reuse of an existing connection. Each
                // StartService needs a matching StopService.
                _serviceSubscribers++;
            }

        }

        /// <summary>
        /// Stops communications service if no subscribers to the service.
        /// </summary>
        public virtual void StopService()
        {
            lock (_serviceSubscribersLock)
            {
                // Only the call that brings the count to zero closes the connection and stops
                // purging.
                _serviceSubscribers--;
                if (_serviceSubscribers == 0)
                {
                    IsRunning = false;
                    CloseConnections();
                    _dbPurgeMgr.StopPurging();
                }
            }
        }

        /// <summary>
        /// Restarts communications connection if it exists.
        /// </summary>
        /// <param name="forceConnection">Option to start the connection if it was stopped.</param>
        public void RestartConnection(bool forceConnection = false)
        {
            // RestartConnection keeps the subscriber count unchanged: StopService takes one off
            // and StartService(true) adds one back. Both re-enter _serviceSubscribersLock on the
            // same thread, and C# lock allows that. When forced with zero subscribers the count
            // goes 0 → -1 → 0, so StopService closes nothing and StartService(true) still builds a
            // new connection.
            lock (_serviceSubscribersLock)
            {
                if (_serviceSubscribers > 0 | forceConnection)
                {
                    StopService();
                    StartService(true);
                }
            }
        }

        /// <summary>
        /// Attempts to connect and validate a connection to a potential unit interface. Used for validating connection for adding new server or if the user fails to authenticated on an new secondary unit interface.
        /// </summary>
        /// <param name="hostname">Server host name.</param>
        /// <param name="port">Server port.</param>
        public void AttemptPrimaryConnection(string hostname, int port)
        {
            // The target is stashed under the same lock that StartService reads it under. The
            // forced restart then connects to it once.
            lock (_serviceSubscribersLock)
            {
                _attemptedConnectionInfo = new ConnectionInfo()
                {
                    ConnectionType = ConnectionInfoType.DirectUnitCommunication,
                    Hostname = hostname,
                    Port = port
                };
                RestartConnection(true);
            }
        }

        /// <summary>
        /// Handles the synchronization request upon reconnection.
        /// </summary>
        public void HandleSyncDataOnDisconnect()
        {
			// Called when a logged-in connection is lost. It records the sequence ids from which
			// the next session should resync.
			if (ServerVersion >= 6.0) // 6.0 and later unit interface versions
			{
				lock (_syncDataLock)
				{
					// All the full re-sync is disabled for Phone for 6.0. But, it is enabled for tablet
					if (DeviceInfo.Platform != DevicePlatform.Android || ServerVersion >= CareTouchInterfaceInfo.C0301InterfaceVersion)
					{
						if (!_provider.IsEventSyncScheduled())
						{
							// The highest of the tracked, initial and stored sequence ids becomes
							// the sync start. Example: tracked 120, initial 150, stored 140 gives
							// 150.
							var eventSequence = _provider.GetLastEventSequenceId(); //the greater of the current tracked sequence number (might have been calculated earlier on...)
							var initialSequence = _authMgr.InitialSequenceId; // which represents the highest sequence
							if (initialSequence > eventSequence)
							{
								eventSequence = initialSequence; // used to track what if any events we have missed or have on disk
							}

							var lastStoredEventSequenceId = _provider.GetStoredLastEventSequenceId();
							var syncSequenceId = eventSequence > lastStoredEventSequenceId ? eventSequence : lastStoredEventSequenceId;
							_provider.StoreLastEventSequenceId(syncSequenceId);
							_provider.EnableEventSync(true);
							// Rings each synced active event individually instead of a single sync
							// sound, on Android only, see ProcessEventsSync.
							NotifyEachSyncedEvent = true;

						}
					}

					// -1 means no message sync point yet. An existing point is kept so messages
					// after it are not skipped.
					var storedSequenceId = _provider.GetStoredLastMessageSequenceId();
					if (storedSequenceId == -1)
					{
						var lastMessageSequenceId = _provider.GetLastChatMessageSequenceId(); //the greater of the current tracked sequence number (might have been calculated earlier on...)
						var globalMessagingSequence = _authMgr.InitialSequenceId; // which represents the highest sequence
						if (globalMessagingSequence > lastMessageSequenceId)
						{
							lastMessageSequenceId = globalMessagingSequence; // used to track what if any events we have missed or have on disk
						}
						_provider.StoreLastMessageSequenceId(lastMessageSequenceId);
					}
				}

			}
	    }
        /// <summary>
        /// Attempts authentication to the unit interface/server.
        /// </summary>
        /// <param name="credentials">User login credentials.</param>
	    public void AttemptAuthentication(UserCredentials credentials)
	    {
		    // Kept until the authentication response. It is only saved on success.
		    _attemptedCredentials = credentials;
		    EventAuthenticationRequest authRequest = CreateAuthenticationRequest(credentials.Username, credentials.Password, true);
		    SendMessage(authRequest);
	    }
	    /// <summary>
        /// Sends an event message over the Data communication channel .
        /// </summary>
        /// <param name="message">The message to send</param>
        public virtual void SendMessage(IEventMessage message)
        {
            // With no manager, the message is dropped and an Unknown status is published directly
            // on the subject. That bypasses OnConnectionStatusChanged, but the constructor
            // subscription still clears attempted credentials.
            if (_communicationMgr == null)
            {
                //generate a local disconnect event as a fallback for connection not found
                _connectionStatusChanged.OnNext(new ConnectionUpdateArgs(ConnectionStatuses.Unknown, ConnectionCloseReasons.Unknown, SocketError.SocketError, ""));
                return;
            }
            _communicationMgr.SendMessage(message);
        }

        /// <summary>
        /// Send a BedInfo message requesting an update of the bed location topology data
        /// </summary>
        /// <param name="inst">The institution name</param>
        /// <param name="unit">The unit name</param>
        /// <param name="bed">The bed name</param>
        public virtual void SendBedInfoRequest(string inst, string unit, string bed)
        {
            // Repeated requests for the same bed are suppressed until a BedInfoResponse arrives or
            // the connection status changes. Example: "North+ICU+4" is sent once.
            var reqKey = inst + "+" + unit + "+" + bed;
            if (reqKey != _currentBedInfoRequest)
            {
                _currentBedInfoRequest = reqKey;
                GenericRequest bedInfoRequest = new GenericRequest("", GenericRequestTypes.BedLocationRequest);
                bedInfoRequest.Institution = inst;
                bedInfoRequest.Zone = unit;
                bedInfoRequest.Location = bed;

                SendMessage(bedInfoRequest);
            }
        }

        /// <summary>
        /// Logoff used by sign-off in app and unit logoff events.
        /// </summary>
        /// <param name="isNormalLogOff">For automatic logoffs override with false.</param>
        /// <param name="logOffReason">For automatic logoffs, set with the reason for the logoff.</param>
        public void Logoff(bool isNormalLogOff = true, string logOffReason = "")
        {
            // Does nothing when already logged off, so repeated failures produce one logoff and
            // one UserLoggedOff notification.
            if (_authMgr.UserStatus != UserStatuses.Logoff)
            {
	            // An automatic logoff always carries a reason, so it always plays the disconnect
	            // sound. A normal logoff with no reason stays silent.
	            if (!isNormalLogOff && string.IsNullOrEmpty(logOffReason))
	            {
		            logOffReason = AppResx.ErrorsAutomaticReconnectFailed;
	            }

                NotificationMgr.ClearAllNotifications();
                CloseConnections();
                // Guid.Empty is passed to stop ringing for all events, not one event.
                _ringtoneMgr.StopRingtone(Guid.Empty);
                if (!string.IsNullOrEmpty(logOffReason))
                {
                    _ringtoneMgr.PlayDisconnectSound();
                }
                _authMgr.LogOffCommand.Execute().Subscribe();
                // Published last, after the connection is closed and the auth manager has logged
                // off.
                _logOffSubject.OnNext(logOffReason);
            }
        }

        /// <summary>
        /// Disconnect notifications are received from the origin of an event due to a loss of data with the unit interface. Some of the servers may not support the message and will confirm with an error.
        /// </summary>
        /// <param name="allow">Option to allow the notification in the app.</param>
        public void SetAllowDisconnectNotifications(bool allow)
        {
            // Applies only to the current manager. A manager created later by StartService is not
            // given this value here.
            if (_communicationMgr != null)
            {
                _communicationMgr.ValidatePingResponse = allow;
            }
        }

        /// <summary>
        /// Raises ringtone and notifications for one event. Lab results only get a lab notification
        /// and never ring.
        /// </summary>
        public void NotifyUserOfEvent(EventInfo eventInfo)
        {
			if (eventInfo.Kind == EventKinds.Lab)
			{
				_localNotificationMgr.CreateLabLocalNotification(eventInfo);
				return;
            }
            bool wakeupDevice = EventMessageHelper.IsAutoWakeupDevice(_currentSettings);

            // When the server does not have the disconnect tone enabled the event will only ring if the user is off in disconnected mode
            // the mobile app does the same
            if (eventInfo.EventId != _appState.DisconnectEventId || 
                (EventMessageHelper.GetDisconnectTone(_currentSettings) != DisconnectTones.Silent
                && _authMgr.UserStatus != UserStatuses.Busy))
            {
				if (wakeupDevice)
				{
					//wake the device if needed
					_deviceInfoHelper.TurnOnScreen();
				}
                _ringtoneMgr.EnqueueRingtone(eventInfo);
            }
            
            //is it notifiable
            if (eventInfo.Priority == EventDefinitions.EventPriorityLow)
            {
                _localNotificationMgr.CreateEventLocalNotification(eventInfo);
                return;
            }

            //if it is not notifiable then still notify
            //set a flag that this event needs additional notification if the user is off normal
            _localNotificationMgr.DisplayEvent(eventInfo);

        }

        ///<summary>
        /// Method to generate localized disconnect alarms
        ///<param name="socketError"/>
        ///</summary>
        private void GenerateDisconnectEvent(SocketError socketError)
        {
            // Cleared so that a sync following this disconnect plays a single sync sound until
            // HandleSyncDataOnDisconnect sets it again.
            NotifyEachSyncedEvent = false;
            // Generate disconnect event
            EventInfo localEvent = EventMessageHelper.CreateDisconnectEvent();

            // Track this event, so when resent from the server, it can be cleared if overridden.
            _appState.DisconnectEventId = localEvent.EventId;

            ProcessEventInfo(localEvent);

            string logMessage;

            if (_authMgr.UserStatus == UserStatuses.Busy)
            {
                logMessage = $"Connection to the server lost. Generating disconnect alarm. User Busy. Socket Error = {socketError}.";
            }
            else
            {
                logMessage = $"Connection to the server lost. Generating disconnect alarm. Socket Error = {socketError}.";
            }
            _logMgr.LogToServer(logMessage, EventLogSeverities.Error,
                        EventLogTypes.Alarm);
            _logMgr.LogInternally(logMessage, EventLogSeverities.Error);
        }

        ///<summary>
        /// Method to generate responses based on the message type
        ///<param name="sender"/>
        ///<param name="args"/>
        ///</summary>
        private void OnMessageReceived(object sender, GenericEventArgs<IEventMessage> args)
        {
            // Each message is processed and stored before it is published, so subscribers observe
            // the updated local state. The type tag selects the cast.
            switch (args.Object.Type)
            {
                case EventMessages.Alarm:
                    var eventInfo = args.Object as EventInfo;
                    ProcessEventInfo(eventInfo);
                    _eventInfoReceived.OnNext(eventInfo);
                    break;
                case EventMessages.LockdownAccessResponse:
                    EventLockdownAccessResponse lockdownResponse = args.Object as EventLockdownAccessResponse;
                    ProcessLockdownResponse(lockdownResponse);
                    _lockdownResponseReceived.OnNext(lockdownResponse);
                    break;
                case EventMessages.UserSettingsResponse:
                    EventUserSettingsResponse userSettings = args.Object as EventUserSettingsResponse;
                    ProcessUserSettingsResponse(userSettings);
                    _userSettingsResponseReceived.OnNext(userSettings);
                    break;
                case EventMessages.SettingsResponse:
                    EventSettingsResponse settingsResponse = args.Object as EventSettingsResponse;
                    // Only the reply to the initial settings request replaces the active settings.
                    // The patient monitoring setting and the confirmed phone number are taken from any
                    // settings response.
                    if (StringHelper.IsEqual(settingsResponse.RequestId, "GlobalSettingsRequest"))
                    {
                        _currentSettings = settingsResponse;
                        _provider.StoreServerSettings(_currentSettings);
                        // Set-up call-specialty when settings from backend available
                        _connectionConfigMgr.ProcessSecondaryConnection(_currentSettings);
                    }
                    if (settingsResponse.DeviceSettings.TryGetValue(DeviceSettings.PatientMonitoring, out var patientMonitoringSetting))
                    {
						_provider.StoreAppSetting(ApplicationSettingType.PatientMonitoring, patientMonitoringSetting);
                    }
                    if (settingsResponse.DeviceSettings.TryGetValue(DeviceSettings.Phone_Number, out var phoneNumber))
                    {
                        _provider.StoreAppSetting(ApplicationSettingType.PhoneNumber, phoneNumber);
                    }
					_settingsResponseReceived.OnNext(settingsResponse);
                    break;
                case EventMessages.AuthenticationResponse:
                    var authResponse = args.Object as EventAuthenticationResponse;
                    ProcessAuthenticationResponse(authResponse);
                    _authenticationResponseReceived.OnNext(authResponse);
                    break;
                case EventMessages.ChangePasswordResponse:
					ChangePasswordResponse change = args.Object as ChangePasswordResponse;
                    _changePasswordResponseReceived.OnNext(change);
					break;
                case EventMessages.EventStatusUpdate:
                    EventStatusUpdate eventUpdate = args.Object as EventStatusUpdate;
                    ProcessEventStatusUpdate(eventUpdate);
                    _eventStatusUpdateReceived.OnNext(eventUpdate);
                    break;
                case EventMessages.EventStatusResponse:
                    EventStatusResponse statusResponse = args.Object as EventStatusResponse;
                    ProcessEventStatusResponse(statusResponse);
                    _eventStatusResponseReceived.OnNext(statusResponse);
                    break;
                case EventMessages.LogResponse:
                    EventLogResponse logResponse = args.Object as EventLogResponse;
                    _logMgr.ProcessLogResponse(logResponse);
                    break;
                case EventMessages.GetUsersResponse:
                    GetUsersResponse getUsersResponse = args.Object as GetUsersResponse;
                    ProcessUsersResponse(getUsersResponse);
                    _getUsersResponseReceived.OnNext(getUsersResponse);
                    break;
                case EventMessages.ChatMessage:
                    ChatMessage chatMessage = args.Object as ChatMessage;
                    ProcessChatMessage(chatMessage);
                    _chatMessageReceived.OnNext(chatMessage);
                    break;
                case EventMessages.ChatMessageUpdate:
                    ChatMessageUpdate chatMessageUpdate = args.Object as ChatMessageUpdate;
                    ProcessChatMessageUpdate(chatMessageUpdate);
                    _chatMessageUpdateReceived.OnNext(chatMessageUpdate);
                    break;
                
                case EventMessages.SyncEventsResponse:
					SyncEventsResponse syncedEventsResponse = args.Object as SyncEventsResponse;
					ProcessEventsSync(syncedEventsResponse);
					_eventSyncResponseReceived.OnNext(syncedEventsResponse);
					break;
                case EventMessages.SyncMessagesResponse:
					SyncMessagesResponse syncedChatsResponse = args.Object as SyncMessagesResponse;
					ProcessChatMessageSync(syncedChatsResponse);
                    _chatSyncResponseReceived.OnNext(syncedChatsResponse);
                    break;
                case EventMessages.GroupDetailsResponse:
                    GroupDetailsResponse groupDetailsResponse = args.Object as GroupDetailsResponse;
                    _provider.StoreGroupDetails(groupDetailsResponse, _authMgr.UserId);
                    _groupDetailsResponseReceived.OnNext(groupDetailsResponse);
                    break;
                case EventMessages.Error:
                    // Server error texts are not shown to users on transponder connections.
                    if (_connectionConfigMgr.PrimaryConnectionInfo.ConnectionType != ConnectionInfoType.CareTransponder)
                    {
                        EventErrorResponse errorResponse = args.Object as EventErrorResponse;
                        _logMgr.ShowTextLog(errorResponse.Result.ResultText);
                    }
                    break;
                case EventMessages.ProviderNoteLocationsResponse:
                    GetProviderNoteLocationsResponse noteLocations = args.Object as GetProviderNoteLocationsResponse;
                    _providerNoteLocationsReceived.OnNext(noteLocations);
                    break;
                case EventMessages.TopologyResponse:
                    TopologyResponse topology = args.Object as TopologyResponse;
                    _topologyResponseReceived.OnNext(topology);
                    break;
                case EventMessages.BedInfoResponse:
                    BedInfoResponse bedInfo = args.Object as BedInfoResponse;
                    _currentBedInfoRequest = string.Empty; //bed info response is the last access, so it can be reset if there will be another action on this
                    _bedInfoResponseReceived.OnNext(bedInfo);
                    break;
                case EventMessages.UnitInfoResponse:
                    UnitInfoResponse unitInfo = args.Object as UnitInfoResponse;
                    _unitInfoResponseReceived.OnNext(unitInfo);
                    break;
                case EventMessages.GetAvailableDelegatesResponse:
                    var availableDelegatesResponse = args.Object as GetAvailableDelegatesResponse;
                    _availableDelegatesResponseReceived.OnNext(availableDelegatesResponse);
                    break;
                case EventMessages.GetAudioFileResponse:
					var audioFileResponse = args.Object as GetAudioFileResponse;
					_getAudioFileResponse.OnNext(audioFileResponse);
					break;
				case EventMessages.AudioSyncResponse:
					var syncResponse = args.Object as AudioSyncResponse;
					_audioSyncResponse.OnNext(syncResponse);
					break;
				case EventMessages.GetMyAssignmentsResponse:
                    var assignmentsResponse = args.Object as GetMyAssignmentsResponse;
                    _assignmentsResponseReceived.OnNext(assignmentsResponse);
                    break;
                case EventMessages.PatientEventsResponse:
                    var messageParsed = args.Object as PatientEventsResponse;
                    // Sorted and searched with the same descending EventId comparer. BinarySearch
                    // is only valid under the order used by Sort.
                    var comparer = new GenericComparer<EventInfo>((x, y) => y.EventId.CompareTo(x.EventId));
                    var events = _provider.GetEventReadStates();
                    events.Sort(comparer);

                    foreach (var entry in messageParsed.Events)
                    {
                        var index = events.BinarySearch(entry, comparer);
                        // Events unknown locally are shown as review-only. Known ones take their
                        // stored read and review state.
                        if (index < 0)
                        {
                            entry.IsReviewOnly = true;
                        }
                        else
                        {
                            var storedReadState = events[index];
                            entry.IsRead = storedReadState.IsRead;
                            entry.IsReviewOnly = storedReadState.IsReviewOnly;
                        }
                    }

                    _patientEventsResponseReceived.OnNext(messageParsed);
                    break;

                case EventMessages.StaffAssignmentsResponse:
                    StaffAssignmentsResponse staffAssignments = args.Object as StaffAssignmentsResponse;
                    _staffAssignmentsResponseReceived.OnNext(staffAssignments);
                    break;

                case EventMessages.LocationSettingsResponse:
                    LocationSettingsResponse locationSettings = args.Object as LocationSettingsResponse;
                    _locationSettingsResponseReceived.OnNext(locationSettings);
                    break;
				case EventMessages.NeolookVideoResponse:
					NeolookVideoResponse responseParsed = args.Object as NeolookVideoResponse;
					_neolookVideoResponseReceieved.OnNext(responseParsed);
					break;
            }
        }

        private void OnConnectionStatusChanged(object sender, ConnectionUpdateArgs args)
        {
            // Any status change invalidates a pending bed request so it can be resent.
            _currentBedInfoRequest = string.Empty;
            if(args.Status == ConnectionStatuses.Authenticated)
            {
                ProcessConnectionEstablished();
            }
            else if (args.Status == ConnectionStatuses.Disconnected)
            {
                ProcessConnectionLost(args);
            }
            else if (args.Status == ConnectionStatuses.Closed)
            {
                ProcessFailedToConnect(args);
            }
            // Published after local processing, so subscribers see IsConnected already updated.
            _connectionStatusChanged.OnNext(args);
        }

        private void OnAnnouncedDisconnectEvent(object sender, ConnectionUpdateArgs args)
        {
			// Announced disconnects raise an alarm only when the feature is enabled and a user is
			// logged in.
			if (!_authMgr.DisabledFeatures.HasFlag(ExcludedFeatures.DisconnectHandlers))
			{
                if (_authMgr.UserStatus != UserStatuses.Logoff)
                {
                    GenerateDisconnectEvent(args.SocketError);
                }
			}

		}

        private void OnInvalidMessageReceived(object sender, EventArgs args)
        {
            _logMgr.LogToServer("Invalid/unknown message received", EventLogSeverities.Error,
                                EventLogTypes.DevelopmentError);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed cleanup: closes the connection, disposes the purge manager and ends the
        /// constructor subscriptions.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                CloseConnections();
                _dbPurgeMgr.Dispose();
                _disposables.Dispose();
            }
        }
    }
}
