/*
 * Keeps one connection to a mobility server through a replaceable MobilityServerCommunicationMgr
 * and republishes what arrives on it as typed observable streams. When the primary or secondary
 * ConnectionInfo in ConnectionConfigurationMgr changes, InitializeCommunicationMgr picks a host
 * and port, and SetCommunicationMgr swaps the manager in and rewires its response, error, status
 * and SSL subscriptions. Start and Stop are counted under _subscriptionLock, so the manager runs
 * while at least one Start is outstanding. OnResponseMessageReceived routes responses by type,
 * commits attempted connections, handles authentication and fills the bed map that FindBedId
 * reads. Request methods stamp messages with the current session key and send them through
 * whichever manager is current.
 */
using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Reached through the static Instance or constructed directly with its collaborators;
    /// disposing it tears down the subscriptions it creates.
    /// </summary>
    public class MobilityConnectionService : ReactiveObject, IComponentResolvable, IDisposable
    {
        /// <summary>
        /// Instance is created on first access by resolving the type through ComponentResolver, so
        /// all callers of Instance share that one resolved object.
        /// </summary>
        private static readonly Lazy<MobilityConnectionService> _lazy = new Lazy<MobilityConnectionService>
            (() => ComponentResolver.Resolve<MobilityConnectionService>());
        private readonly CareTouchProvider _provider;
        private readonly MobilityServerCommunicationMgrFactory _commFactory;
        private readonly ConnectionConfigurationMgr _connectionConfigMgr;
        private readonly AuthenticationMgr _authMgr;
        /// <summary>
        /// Both bed subjects are BehaviorSubjects seeded with null, so the latest response can be
        /// read back through Value; the public streams filter null out, and pushing null again
        /// invalidates the cached list.
        /// </summary>
        private readonly BehaviorSubject<MobileAssignBedsResponse> _assignedBedsSubject = new BehaviorSubject<MobileAssignBedsResponse>(null);
        private readonly BehaviorSubject<MobileGetMyBedsResponse> _getMyBedsSubject = new BehaviorSubject<MobileGetMyBedsResponse>(null);
        /// <summary>
        /// Plain subjects replay nothing, so a subscriber only receives responses that arrive after
        /// it subscribes.
        /// </summary>
        private readonly Subject<MobileLockdownAccessResponse> _lockdownResponseSubject = new Subject<MobileLockdownAccessResponse>();
        private readonly Subject<MobileChangePasswordResponse> _passwordUpdateResponseSubject = new Subject<MobileChangePasswordResponse>();
        private readonly Subject<MobilePhysioDataResponse> _physioDataSubject = new Subject<MobilePhysioDataResponse>();
        private readonly Subject<MobilePhysioConfigResponse> _physioConfigSubject = new Subject<MobilePhysioConfigResponse>();
        private readonly Subject<MobilePatientUpdateResponse> _patientUpdateSubject = new Subject<MobilePatientUpdateResponse>();
        private readonly Subject<MobileAcknowledgeAlarmResponse> _acknowledgeResponseSubject = new Subject<MobileAcknowledgeAlarmResponse>();
        private readonly Subject<MobileNumericControlsResponse> _numericControlsSubject = new Subject<MobileNumericControlsResponse>();
        private readonly Subject<MobileSaveWavestripResponse> _saveWavestripSubject = new Subject<MobileSaveWavestripResponse>();
        private readonly Subject<MobileResultList> _errorsSubject = new Subject<MobileResultList>();
        /// <summary>
        /// Set by AttemptPrimaryConnection and written into the configuration only when a lockdown
        /// response succeeds; InitializeCommunicationMgr resets it.
        /// </summary>
        ConnectionInfo _attemptedConnectionInfo;
        /// <summary>
        /// Number of Start calls not yet matched by Stop; read and written only under
        /// _subscriptionLock.
        /// </summary>
        private int _subscribedCount;
        /// <summary>
        /// Shared SingleBedSubscriber objects, matched by IsSameBed; GetBedSubscriber locks this
        /// list during lookup and insert.
        /// </summary>
        private readonly List<SingleBedSubscriber> _bedSubscriberPool = new List<SingleBedSubscriber>();
        /// <summary>
        /// Maps institution name, compared case-insensitively, to a map of bed label to bed id. It
        /// is filled from GetMyBeds responses and cleared when Stop brings the count to zero.
        /// </summary>
        private readonly Dictionary<string, StringToStringDictionary> _picixTopology = new Dictionary<string, StringToStringDictionary>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the current manager and the subscriptions to it, and is cleared on every swap so
        /// both are disposed together; _disposables holds the constructor's long-lived
        /// subscriptions.
        /// </summary>
        private readonly CompositeDisposable _communicationMgrDisposables = new CompositeDisposable();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Reactive, so DoesMobilityConnectionExist and the status and SSL bindings follow each
        /// swap.
        /// </summary>
        [Reactive] private MobilityServerCommunicationMgr CommunicationMgr { get; set; }
        private readonly object _subscriptionLock = new object();
        /// <summary>
        /// Default wiring uses a new factory and the shared Instance of each manager.
        /// </summary>
        public MobilityConnectionService() : this(new MobilityServerCommunicationMgrFactory(), CareTouchProvider.Instance, ConnectionConfigurationMgr.Instance, AuthenticationMgr.Instance) { }

        public MobilityConnectionService(MobilityServerCommunicationMgrFactory commFactory, CareTouchProvider provider,
            ConnectionConfigurationMgr connConfigMgr, AuthenticationMgr authMgr)
        {
            // Non-null placeholders until the server sends real settings and an authentication
            // result.
            CurrentSettings = new MobileSettingsResponse(string.Empty);
            AuthenticationResult = new MobileResult(MobileResultCodes.Undefined);

            _commFactory = commFactory;
            _provider = provider;
            _connectionConfigMgr = connConfigMgr;
            _authMgr = authMgr;

            // Loaded before the configuration subscription below, because that subscription builds
            // the first manager right away and the factory flag depends on PicVersion.
            PicVersion = _provider.GetMobilityServerInterfaceVersion();

            this.WhenAnyValue(x => x.CommunicationMgr)
                .Select(x => x != null)
                .ToPropertyEx(this, x => x.DoesMobilityConnectionExist, false, false)
                .DisposeWith(_disposables);

            // WhenAnyValue emits the current pair on subscribe and again whenever either value
            // changes, so a manager is created during construction and rebuilt whenever the
            // configuration moves.
            _connectionConfigMgr.WhenAnyValue(x => x.PrimaryConnectionInfo, x => x.SecondaryConnectionInfo,
                    (primaryConnInfo, secondaryConnInfo) =>
                    {
                        InitializeCommunicationMgr(primaryConnInfo, secondaryConnInfo);
                        return Unit.Default;
                    })
                .Subscribe()
                .DisposeWith(_disposables);

            // CombineLatest pairs each credential set with the latest primary connection. While
            // that connection is a MobilityServer, the credentials are replaced by a fresh
            // UserCredentials, and the filter drops any result with a null or empty Username. The
            // credentials that ProcessAuthenticationResult executes after a MobilityServer login
            // come back through here and get that replacement.
            _authMgr.SetUserCredentialsCommand
                .CombineLatest(this.WhenAnyValue(x => x._connectionConfigMgr.PrimaryConnectionInfo), (newCredential, primaryConnection) =>
                    primaryConnection.ConnectionType == ConnectionInfoType.MobilityServer ? new UserCredentials() : newCredential)
                .Where(x => !string.IsNullOrEmpty(x.Username))
                .Subscribe(credentials => SetUserInfo(credentials.Username, credentials.Password))
                .DisposeWith(_disposables);
        }
        /// <summary>
        /// Delegates to the current manager; does nothing when there is none and leaves the Start
        /// count alone.
        /// </summary>
        public void Restart()
        {
            CommunicationMgr?.Restart();
        }

        /// <summary>
        /// Only the first outstanding Start starts the manager; later calls just count. For
        /// example, Start, Start, Stop leaves the count at 1 and the manager running. With no
        /// manager yet the count still rises, so SetCommunicationMgr starts the manager once one
        /// arrives.
        /// </summary>
        public void Start()
        {
            lock (_subscriptionLock)
            {
                if (_subscribedCount == 0)
                {
                    CommunicationMgr?.Start();
                }

                _subscribedCount++;
            }
        }

        /// <summary>
        /// The count never drops below zero. At zero the manager is stopped and the bed topology
        /// emptied, so FindBedId returns an empty string until a new bed list arrives. A Stop with
        /// the count already at zero still runs this stop and clear.
        /// </summary>
        public virtual void Stop()
        {
            lock (_subscriptionLock)
            {
                if (_subscribedCount > 0)
                {
                    _subscribedCount--;
                }

                if (_subscribedCount == 0)
                {
                    CommunicationMgr?.Stop();
                    _picixTopology.Clear();
                }
            }
        }

        /// <summary>
        /// True exactly while CommunicationMgr is non-null, kept so by the first subscription in
        /// the constructor.
        /// </summary>
        [ObservableAsProperty]
        public virtual bool DoesMobilityConnectionExist { get; }

        [Reactive] public virtual double PicVersion { get; private set; }

        [Reactive] public virtual bool IsSslError { get; private set; }

        [Reactive] public virtual ConnectionStatuses ConnectionStatus { get; private set; }

        [Reactive] public virtual MobileSettingsResponse CurrentSettings { get; private set; }

        [Reactive] public virtual MobileResult AuthenticationResult { get; private set; }

        /// <summary>
        /// AsObservable hides the subjects, so callers can subscribe but cannot publish.
        /// </summary>
        public IObservable<MobileResultList> ErrorsOccurred => _errorsSubject.AsObservable();
        public IObservable<MobileLockdownAccessResponse> LockdownResponseReceived => _lockdownResponseSubject.AsObservable();
        public virtual IObservable<MobileChangePasswordResponse> PasswordUpdateResponseReceived => _passwordUpdateResponseSubject.AsObservable();
        /// <summary>
        /// These filter out the BehaviorSubject's null. A new subscriber gets the latest real
        /// response at once, or nothing until one arrives.
        /// </summary>
        public IObservable<MobileAssignBedsResponse> AssignedBedsResponse => _assignedBedsSubject.Where(x => x != null);
        public virtual IObservable<MobileGetMyBedsResponse> BedListReceivedSubject => _getMyBedsSubject.Where(x => x != null);
        public virtual IObservable<MobilePhysioDataResponse> PhysioDataReceived => _physioDataSubject.AsObservable();
        public virtual IObservable<MobilePhysioConfigResponse> PhysioConfigReceived => _physioConfigSubject.AsObservable();
        public virtual IObservable<MobilePatientUpdateResponse> PatientUpdateReceived => _patientUpdateSubject.AsObservable();
        public IObservable<MobileAcknowledgeAlarmResponse> AcknowledgeResponseReceived => _acknowledgeResponseSubject.AsObservable();
        public IObservable<MobileNumericControlsResponse> NumericControlsResponseReceived => _numericControlsSubject.AsObservable();
        public virtual IObservable<MobileSaveWavestripResponse> SaveWavestripResponseReceived => _saveWavestripSubject.AsObservable();

        public static MobilityConnectionService Instance => _lazy.Value;

        /// <summary>
        /// Swaps in the new manager only when forced, when either manager is null, or when host or
        /// port differ. Otherwise the passed manager is not taken up, and the current one keeps
        /// running with its subscriptions intact. Holds _subscriptionLock so a swap cannot
        /// interleave with Start or Stop.
        /// </summary>
        private void SetCommunicationMgr(MobilityServerCommunicationMgr communicationMgr, bool forceRestart = false)
        {
            lock (_subscriptionLock)
            {
                if (forceRestart ||
                communicationMgr == null ||
                CommunicationMgr == null ||
                !CommunicationMgr.Hostname.IsEqual(communicationMgr.Hostname) ||
                CommunicationMgr.Port != communicationMgr.Port)
                {
                    // Disposes the previous manager and every subscription made to it, so the old
                    // connection stops feeding the subjects before the new one is wired.
                    _communicationMgrDisposables.Clear();

                    CommunicationMgr = communicationMgr;

                    if (CommunicationMgr != null)
                    {
                        CommunicationMgr.DisposeWith(_communicationMgrDisposables);

                        CommunicationMgr.ResponseMessageReceived
                            .Subscribe(OnResponseMessageReceived)
                            .DisposeWith(_communicationMgrDisposables);

                        CommunicationMgr.ErrorsOccurred
                            .Subscribe(x => _errorsSubject.OnNext(x))
                            .DisposeWith(_communicationMgrDisposables);

                        // On Connected or Idle the cached bed list is reset to null.
                        // GetAvailableBedSectors and SetNewAssignedBeds then work from an empty
                        // list until a fresh GetMyBeds response arrives.
                        this.WhenAnyValue(x => x.CommunicationMgr.CurrentConnectionStatus)
                            .Subscribe(x =>
                            {
                                if (x.IsOneOf(ConnectionStatuses.Connected, ConnectionStatuses.Idle))
                                {
                                    _getMyBedsSubject.OnNext(null);
                                }

                                ConnectionStatus = x;
                            })
                            .DisposeWith(_communicationMgrDisposables);

                        this.WhenAnyValue(x => x.CommunicationMgr.IsSslError)
                            .Subscribe(isSslError => { IsSslError = isSslError; })
                            .DisposeWith(_communicationMgrDisposables);

                        // A replacement that arrives while Starts are outstanding is started at
                        // once, so a reconnect keeps running without another Start.
                        if (_subscribedCount > 0)
                        {
                            CommunicationMgr.Start();
                        }
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Dispatches by response.Type and casts with as; response types not listed are ignored.
        /// </summary>
        private void OnResponseMessageReceived(IMobileDeviceResponse response)
        {
            switch (response.Type)
            {
                case MobileDeviceResponses.LockdownAccessResponse:
                    var lockdownResponse = response as MobileLockdownAccessResponse;

                    // A mismatched product version is handled like success. The attempted details
                    // are committed, and the server version is stored in both the provider and
                    // PicVersion, so later managers take their version flag from it.
                    if (lockdownResponse.Result.ResultCode == MobileResultCodes.Success || lockdownResponse.Result.ResultCode == MobileResultCodes.NAKMismatchedProductVersion)
                    {
                        // Read once into a local, so the check and the use see the same value even
                        // if another thread resets the field.
                        var attemptedConnectionInfo = _attemptedConnectionInfo;

                        if (attemptedConnectionInfo != null)
                        {
                            // If this changes PrimaryConnectionInfo, the constructor's
                            // configuration subscription runs InitializeCommunicationMgr. With the
                            // same host and port, SetCommunicationMgr keeps the manager that just
                            // connected.
                            _connectionConfigMgr.SetPrimaryConnectionDetails(attemptedConnectionInfo);
                            _attemptedConnectionInfo = null;
                        }

                        _provider.StoreMobilityServerInterfaceVersion(lockdownResponse.ServerVersion);
                        PicVersion = lockdownResponse.ServerVersion;
                    }

                    // Published for every result code, so listeners also learn of failed attempts.
                    _lockdownResponseSubject.OnNext(lockdownResponse);
                    break;
                case MobileDeviceResponses.SettingsResponse:
                    CurrentSettings = response as MobileSettingsResponse;
                    break;
                // Authenticate and Identify responses share one handler, which acts only on their
                // result.
                case MobileDeviceResponses.AuthenticateResponse:
                    var authenticationResponse = response as MobileAuthenticationResponse;
                    ProcessAuthenticationResult(authenticationResponse.Result);
                    break;
                case MobileDeviceResponses.IdentifyResponse:
                    var identificationResponse = response as MobileIdentificationResponse;
                    ProcessAuthenticationResult(identificationResponse.Result);
                    break;
                case MobileDeviceResponses.ChangePasswordResponse:
                    _passwordUpdateResponseSubject.OnNext(response as MobileChangePasswordResponse);
                    break;
                case MobileDeviceResponses.GetMyBedsResponse:
                    var getMyBedsResponse = response as MobileGetMyBedsResponse;
                    // The topology is updated before publishing, so subscribers that call
                    // FindBedId already see the new beds.
                    ProcessGetMyBedsResponse(getMyBedsResponse);
                    _getMyBedsSubject.OnNext(getMyBedsResponse);
                    break;
                case MobileDeviceResponses.AssignBedsResponse:
                    // A new bed list is requested first, so the cached GetMyBeds response is
                    // refreshed with the server's view of the new assignment.
                    SendBedListRequest();
                    _assignedBedsSubject.OnNext(response as MobileAssignBedsResponse);
                    break;
                case MobileDeviceResponses.PhysioDataResponse:
                    _physioDataSubject.OnNext(response as MobilePhysioDataResponse);
                    break;
                case MobileDeviceResponses.PhysioConfigResponse:
                    _physioConfigSubject.OnNext(response as MobilePhysioConfigResponse);
                    break;
                case MobileDeviceResponses.PatientUpdateResponse:
                    _patientUpdateSubject.OnNext(response as MobilePatientUpdateResponse);
                    break;
                case MobileDeviceResponses.AcknowledgeAlarmResponse:
                    _acknowledgeResponseSubject.OnNext(response as MobileAcknowledgeAlarmResponse);
                    break;
                case MobileDeviceResponses.NumericControlsResponse:
                    _numericControlsSubject.OnNext(response as MobileNumericControlsResponse);
                    break;
                case MobileDeviceResponses.SaveWavestripResponse:
                    _saveWavestripSubject.OnNext(response as MobileSaveWavestripResponse);
                    break;
            }
        }

        /// <summary>
        /// Chooses the endpoint: a primary of type MobilityServer or CareEventService wins, else a
        /// MobilityServer secondary is used, else the manager is removed. For example, a primary of
        /// another type plus a MobilityServer secondary at host B, port P gives a manager for B:P.
        /// </summary>
        private void InitializeCommunicationMgr(ConnectionInfo primaryConn, ConnectionInfo secondaryConn)
        {
            string hostname;
            int port;
            // Any pending attempt is abandoned because the configuration itself has changed.
            _attemptedConnectionInfo = null;

            if (primaryConn.ConnectionType == ConnectionInfoType.MobilityServer || primaryConn.ConnectionType == ConnectionInfoType.CareEventService)
            {
                hostname = primaryConn.Hostname;
                port = primaryConn.Port;
            }
            else if (secondaryConn.ConnectionType == ConnectionInfoType.MobilityServer)
            {
                hostname = secondaryConn.Hostname;
                port = secondaryConn.Port;
            }
            else
            {
                SetCommunicationMgr(null);
                return;
            }

            // The new manager starts with the credentials currently stored in AuthenticationMgr.
            UserCredentials userCredentials = _authMgr.GetCredentials();
            // True from 3.5 upward: a stored PicVersion of 3.4 gives false, while 3.5 or 4.0 gives
            // true.
            var isNewPicServerVersion = PicVersion >= 3.5 ? true : false;
            var communicationMgr = _commFactory.Create(hostname, port, userCredentials.Username, userCredentials.Password, isNewPicServerVersion);

            SetCommunicationMgr(communicationMgr);
        }

        /// <summary>
        /// On success with a MobilityServer primary, copies the manager's current credentials into
        /// AuthenticationMgr and marks the user authenticated. Any success then asks for the bed
        /// list. AuthenticationResult is set last, for failures too, so observers see it after
        /// these steps.
        /// </summary>
        private void ProcessAuthenticationResult(MobileResult result)
        {
            if (result.ResultCode == MobileResultCodes.Success)
            {
                if (_connectionConfigMgr.PrimaryConnectionInfo.ConnectionType == ConnectionInfoType.MobilityServer)
                {
                    UserCredentials currentUserCredentials = CommunicationMgr?.GetCurrentCredentials();

                    if (currentUserCredentials != null)
                    {
                        _authMgr.SetUserCredentialsCommand.Execute(currentUserCredentials).Subscribe();
                    }

                    _authMgr.SetUserStatusCommand.Execute(UserStatuses.Authenticated).Subscribe();
                }

                SendBedListRequest();
            }

            AuthenticationResult = result;
        }

        /// <summary>
        /// Merges into the topology rather than replacing it. Beds from earlier responses stay, and
        /// a label seen again has its id overwritten; for example, label B1 first sent with id x,
        /// then with id y, maps to y.
        /// </summary>
        private void ProcessGetMyBedsResponse(MobileGetMyBedsResponse response)
        {
            lock (_picixTopology)
            {
                foreach (var unitPatientList in response.UnitToPatients)
                {
                    var unit = unitPatientList.Key;

                    if (!_picixTopology.TryGetValue(unit.InstitutionName, out StringToStringDictionary unitToBeds))
                    {
                        unitToBeds = new StringToStringDictionary();
                        _picixTopology[unit.InstitutionName] = unitToBeds;
                    }

                    foreach (var patient in unitPatientList.Value)
                    {
                        unitToBeds[patient.Bed.Label] = patient.Bed.Id;
                    }
                }
            }
        }

        /// <summary>
        /// Only the explicit Dispose path releases the subscriptions and the current manager; a
        /// false argument does nothing.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                _disposables.Dispose();
                _communicationMgrDisposables.Dispose();
            }
        }

        /// <summary>
        /// Tries a server before it becomes configuration: the details wait in
        /// _attemptedConnectionInfo until a successful lockdown response commits them. The manager
        /// is created with empty credentials and forced in, replacing the current one even when
        /// host and port match.
        /// </summary>
        public void AttemptPrimaryConnection(string hostname, int port)
        {
            _attemptedConnectionInfo = new ConnectionInfo
            {
                ConnectionType = ConnectionInfoType.MobilityServer,
                Hostname = hostname,
                Port = port
            };

            var isNewPicServerVersion = PicVersion >= 3.5 ? true : false;

            MobilityServerCommunicationMgr communicationMgr = _commFactory.Create(hostname, port, string.Empty, string.Empty, isNewPicServerVersion);

            SetCommunicationMgr(communicationMgr, true);
        }

        /// <summary>
        /// Returns false when there is no manager; otherwise returns the manager's own answer.
        /// </summary>
        public bool SetUserInfo(string username, string password, bool forceRestart = false)
        {
            return CommunicationMgr?.SetUserInfo(username, password, forceRestart) ?? false;
        }

        /// <summary>
        /// Logs off in AuthenticationMgr first, then clears the manager's credentials.
        /// </summary>
        public void LogOff()
        {
            _authMgr.LogOffCommand.Execute().Subscribe();
            SetUserInfo(string.Empty, string.Empty);
        }

        /// <summary>
        /// Tries each institution name in order. An institution missing from the topology falls
        /// back to the entry stored under an empty institution name. Within a matching institution
        /// each bed name is tried, and the first hit wins. Returns an empty string when nothing
        /// matches, including after Stop has cleared the topology.
        /// </summary>
        public virtual string FindBedId(BedSubscriptionInfo subscriptionInfo)
        {
            foreach (var instName in subscriptionInfo.AllInstitutionNames)
            {
                if (_picixTopology.TryGetValue(instName, out StringToStringDictionary unitBeds) ||
                    _picixTopology.TryGetValue(string.Empty, out unitBeds))
                {
                    foreach (var bedName in subscriptionInfo.AllBedNames)
                    {
                        if (unitBeds.TryGetValue(bedName, out string bedId))
                        {
                            return bedId;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reuses a pooled subscriber for the same bed when Retain succeeds on it. If none exists
        /// or Retain returns false, a new one is created, retained and added. Each call returns its
        /// own handle, carrying the caller's subscriptionInfo, over the shared subscriber.
        /// </summary>
        public virtual ISingleBedSubscriberHandle GetBedSubscriber(BedSubscriptionInfo subscriptionInfo)
        {
            lock (_bedSubscriberPool)
            {
                SingleBedSubscriber bedSubscriber = _bedSubscriberPool.Find(x => x.SubscriptionInfo.IsSameBed(subscriptionInfo));

                if (bedSubscriber == null || !bedSubscriber.Retain())
                {
                    bedSubscriber = new SingleBedSubscriber(subscriptionInfo, this);
                    bedSubscriber.Retain();
                    _bedSubscriberPool.Add(bedSubscriber);
                }

                return new SingleBedSubscriberHandle(subscriptionInfo, bedSubscriber);
            }
        }

        public void RemoveBedSubscriber(SingleBedSubscriber bedSubscriber)
        {
            _bedSubscriberPool.Remove(bedSubscriber);
        }

        /// <summary>
        /// A fresh GUID serves as the request id. With no manager the session key is null and
        /// nothing is sent.
        /// </summary>
        public void SendBedListRequest()
        {
            var request = new MobileGetMyBedsRequest(Guid.NewGuid().ToString(), CommunicationMgr?.SessionKey);
            CommunicationMgr?.SendMessage(request, false);
        }

        public void SendLogRequest(EventLog log)
        {
            // The log is stored through the provider before sending, so it is kept even when there
            // is no manager to send it.
            _provider.StoreLog(log);

            var request = new MobileServiceLogRequest(log.Id.ToString(), CommunicationMgr?.SessionKey, log.Log);
            CommunicationMgr?.SendMessage(request, false);
        }

        /// <summary>
        ///     Gets the last received available bed sectors.
        /// </summary>
        /// <returns>The last received list of available bed sectors</returns>
        public List<IMyAssignmentsItemViewModel> GetAvailableBedSectors()
        {
            // Built from the cached GetMyBeds response, keeping only patients whose bed id is in
            // AssignedBeds. Returns an empty list when nothing is cached, for example right after
            // a Connected or Idle status reset the cache.
            List<IMyAssignmentsItemViewModel> myAssignmentsItems = new List<IMyAssignmentsItemViewModel>();

            MobileGetMyBedsResponse getMyBedsResponse = _getMyBedsSubject.Value;

            if (getMyBedsResponse != null)
            {
                foreach (KeyValuePair<MobileUnit, MobilePatientList> entry in getMyBedsResponse.UnitToPatients)
                {
                    foreach (MobilePatient patient in entry.Value)
                    {
                        if (getMyBedsResponse.AssignedBeds.Contains(patient.Bed.Id))
                        {
                            BedSectorItemViewModel bedSector = new BedSectorItemViewModel();

                            bedSector.SubscriptionInfo.BedLabel = patient.Bed.Label;
                            bedSector.SubscriptionInfo.UnitLabel = entry.Key.Name;
                            bedSector.SubscriptionInfo.InstitutionName = entry.Key.InstitutionName;
                            bedSector.Location.Label = patient.Bed.Label;
                            bedSector.Location.Patient.PatientId = patient.Info.Id;
                            bedSector.Location.Patient.DisplayName = patient.Info.DisplayName;

                            myAssignmentsItems.Add(bedSector);
                        }
                    }
                }
            }

            // Sorted with the default comparer of the item type.
            myAssignmentsItems.Sort();
            return myAssignmentsItems;
        }

        /// <summary>
        ///     Sends an assign beds request containing the new bed lists
        /// </summary>
        public void SetNewAssignedBeds(StringList newAssignedBedIds)
        {
            // Only the difference from the cached assignment is sent. For example, current A, B
            // and new B, C give A false and C true, while B is left out.
            MobileAssignBedsRequest request = new MobileAssignBedsRequest(string.Empty, CommunicationMgr?.SessionKey);

            List<string> currentlyAssignedBeds = new List<string>();

            if (_getMyBedsSubject.Value != null)
            {
                currentlyAssignedBeds = _getMyBedsSubject.Value.AssignedBeds;
            }

            var bedsToAssign = newAssignedBedIds.Except(currentlyAssignedBeds);
            var bedsToUnassign = currentlyAssignedBeds.Except(newAssignedBedIds);

            foreach (var bed in bedsToUnassign)
            {
                request.BedAssignments.Add(bed, false);
            }

            foreach (var bed in bedsToAssign)
            {
                request.BedAssignments.Add(bed, true);
            }

            // Make sure the list actually has changed before sending request to PIC-iX
            if (request.BedAssignments.Count > 0)
            {
                CommunicationMgr?.SendMessage(request, true);
            }
        }

        public bool IsAssignedBedsChanged(StringList newAssignedBedIds)
        {
            List<string> currentlyAssignedBeds = new List<string>();

            if (_getMyBedsSubject.Value != null)
            {
                currentlyAssignedBeds = _getMyBedsSubject.Value.AssignedBeds;
            }

            return Enumerable.SequenceEqual(newAssignedBedIds.OrderBy(t => t), currentlyAssignedBeds.OrderBy(t => t));
        }

        /// <summary>
        /// With no manager the session key is null and the send is skipped; the same holds for the
        /// other request senders that use ?. on CommunicationMgr.
        /// </summary>
        public void SendAcknowledgeRequest(string bedId, GuidList alarmIds, string requestId)
        {
            var request = new MobileAcknowledgeAlarmRequest(requestId, CommunicationMgr?.SessionKey, bedId, alarmIds);
            CommunicationMgr?.SendMessage(request, true);
        }

        public void SendNumericControlsRequest(string bedId, string numericId, string requestId, MobileNumericControlRequestTypes requestType,
                                               List<MobileNumericAction> actions)
        {

            var request = new MobileNumericControlsRequest()
            {
                SessionKey = CommunicationMgr?.SessionKey,
                BedId = bedId,
                NumericId = numericId,
                RequestId = requestId,
                RequestType = requestType,
                Actions = actions
            };
            CommunicationMgr?.SendMessage(request, true);

        }

        public virtual void SendSaveWavestripRequest(SaveWavestripArguments settings, string title, string requestId)
        {
            var request = new MobileSaveWavestripRequest()
            {
                RequestId = requestId,
                SessionKey = CommunicationMgr.SessionKey,
                Title = title,
                AlarmId = settings.AlarmId,
                PatientId = settings.PatientId,
                StayId = settings.StayId,
                Sequence = settings.Sequence,
            };
            CommunicationMgr.SendMessage(request, true);
        }

        /// <summary>
        /// Wraps this single bed subscription in a request of its own.
        /// </summary>
        public virtual void SendSubscribeToBedRequest(MobileSubscriptionInfo mobileSubscriptionRequest, string requestId)
        {
            var request = new MobileSubscribeToBedsRequest(requestId, CommunicationMgr?.SessionKey);
            request.BedSubscriptions.Add(mobileSubscriptionRequest);
            CommunicationMgr?.SendMessage(request, true);
        }

        /// <summary>
        /// The session key is set on the caller's request right away. The send runs on the task
        /// pool and reads CommunicationMgr again at that point, so it goes through whichever
        /// manager is current then. Observable.Start begins the work immediately, with no
        /// subscriber needed.
        /// </summary>
        public virtual void SendMessageAsync(IMobileDeviceRequest request)
        {
            request.SessionKey = CommunicationMgr?.SessionKey;

            Observable.Start(() => CommunicationMgr?.SendMessage(request, true), RxApp.TaskpoolScheduler);
        }

        #region IDisposable Support
        /// <summary>
        /// Standard dispose pattern: releases everything, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
