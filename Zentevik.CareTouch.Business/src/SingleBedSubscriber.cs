using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// This type represents a single Bed subscribed to MobileBridgeSL.
    /// </summary>
    public class SingleBedSubscriber : ReactiveObject, IDisposable
    {
        // We keep the current Acknowledge request id to filter out the response we are interested in
        // When we receive a response with the same request id.
        private string _acknowledgeRequestId;
        // We keep the current Numeric Control request id to filter out the response we are interested in
        // When we receive a response with the same request id.
        private string _numericControlRequestId;

        // The cache object holding the enumeration information
        private readonly SourceCache<MobileEnumeration, Guid> _enumerationsCache;
        // The cache object holding the numeric information
        private readonly SourceCache<MobileNumeric, Guid> _numericsCache;
        // The comparer logic is used to check if a MobileAlert has higher or lower priority when sorting.
        private readonly MobileAlertComparer _comparer;

        // The subject for subscription that publish the Numeric Control information
        private readonly Subject<MobileNumericControlsResponse> _numericControlsSubject;
        // The subject for subscription that publish the Alarm Acknowledge information
        private readonly Subject<MobileAcknowledgeAlarmResponse> _acknowledgeAlarmsSubject;
        // The subject for subscription that publish the Physio Data
        private readonly Subject<MobilePhysioData> _physioDataSubject;

        // The data that the Subscriber object is subscribed to
        private readonly List<BedSubscriptionInfo> _subscriptions;
        /// <summary>
        /// This lock guards _subscriptions, _currentlySubscribedDataFormat and the bed lookup.
        /// RequestSubscription takes it again while callers already hold it, which C# lock allows
        /// on the same thread.
        /// </summary>
        private readonly object _subscriptionLock;
        /// <summary>
        /// This is the bitwise union of the DataFormat of every entry in _subscriptions. For
        /// example, entries with formats A and B give A|B, and removing A leaves B. mdfNone means
        /// no client wants data, and authentication changes then send no request.
        /// </summary>
        private MobileDataFormats _currentlySubscribedDataFormat;
        private BedSubscriptionInfo _subscriptionInfo;

        // The object for RX subscription management, all the subscription will be added here
        // By the end of the life of the object, we can dispose this one to avoid problems and
        // Resource leak.
        private readonly CompositeDisposable _disposables;

        // Reference counting to dispose the object when necessary
        private int _retainCount;
        /// <summary>
        /// Release holds this lock and then takes _subscriptionLock through UnsubscribeAll. Taking
        /// them in the opposite order elsewhere could deadlock.
        /// </summary>
        private readonly object _retainLock;

        /*
         * For Reactive objects, all property must implement at least one of the following:
         * 1. Subscribe to a IObservable with ToPropertyEx or ObservableAsPropertyHelper to
         * initialize the property, both read and write should be manage throught ObservableAsPropertyHelper object
         * and exposed as a ObservableAsPropertyAttribute in the property getter method.
         * 
         * 2. ReactiveAttribute and RaiseAndSetIfChanged, this is the simples solution, just make sure you use
         * the backing field according to their respective initialization order !!
         */

        [ObservableAsProperty]
        public DateTimeOffset CurrentPhysioDateTime { get; }
        [ObservableAsProperty]
        public virtual ulong CurrentSequenceId { get; }
        [ObservableAsProperty]
        public bool IsLoading { get; }
        [ObservableAsProperty]
        public int AlertsCount { get; }
        [ObservableAsProperty]
        public virtual bool HasActiveAlarms { get; }
        [ObservableAsProperty]
        public MobileAlert HighestPriorityAlert { get; }
        [ObservableAsProperty]
        public virtual int NumberOfNumericsManaged { get; }
        [ObservableAsProperty]
        public string PatientId { get; }
        [ObservableAsProperty]
        public virtual MobilePatientUpdateResponse LastPatientUpdate { get; }

        /// <summary>
        /// The current list instance also serves as the lock object for alert access, and it is
        /// replaced rather than mutated.
        /// </summary>
        [Reactive]
        public virtual MobileAlertList CurrentAlerts { get; set; }
        [Reactive]
        public virtual MobilePhysioData PhysioConfig { get; private set; }
        [Reactive]
        public virtual bool IsBedNotFound { get; private set; }
        /// <summary>
        /// This is true from the first Subscribe until a patient update for CurrentSubscribedBedId
        /// arrives. It is one input of IsLoading.
        /// </summary>
        [Reactive]
        private bool IsWaitingForSubscription { get; set; }

        public IObservable<MobilePhysioData> PhysioData => _physioDataSubject;
        public virtual IObservable<MobileAcknowledgeAlarmResponse> AcknowledgeResponseReceived => _acknowledgeAlarmsSubject;
        public virtual IObservable<MobileNumericControlsResponse> NumericControlsResponseReceived => _numericControlsSubject;
        public IObservable<IChangeSet<MobileEnumeration, Guid>> CurrentEnumerations { get; }
        public IObservable<IChangeSet<MobileNumeric, Guid>> CurrentNumerics { get; }

        /// <summary>
        /// MobilityService contains all the logic to interact with clients above this level
        /// All the logic to Interact with Smart Central goes inside MobilityConnectionService
        /// </summary>
        public virtual MobilityConnectionService MobilityService { get; }

        /// <summary>
        /// Current BedId as found by matching the Bed information to the FriendlyIdentifier,
        /// WardId and Equipment information given to MobileBridgeSL
        /// </summary>
        public string CurrentSubscribedBedId { get; private set; }

        public string BedLabel => _subscriptionInfo.BedLabel;
        public string UnitLabel => _subscriptionInfo.UnitLabel;
        public virtual BedSubscriptionInfo SubscriptionInfo => _subscriptionInfo;

        /// <summary>
        /// Every stream is wired here and collected in _disposables, so a single Dispose stops them
        /// all.
        /// </summary>
        public SingleBedSubscriber(BedSubscriptionInfo subscriptionInfo, MobilityConnectionService mobilityService)
        {
            _subscriptionInfo = subscriptionInfo;
            MobilityService = mobilityService;
            _subscriptions = new List<BedSubscriptionInfo>();
            _subscriptionLock = new object();
            _retainLock = new object();

            _enumerationsCache = new SourceCache<MobileEnumeration, Guid>(x => x.Id);
            _numericsCache = new SourceCache<MobileNumeric, Guid>(x => x.Id);
            _comparer = new MobileAlertComparer();

            _numericControlsSubject = new Subject<MobileNumericControlsResponse>();
            _acknowledgeAlarmsSubject = new Subject<MobileAcknowledgeAlarmResponse>();
            _physioDataSubject = new Subject<MobilePhysioData>();

            _disposables = new CompositeDisposable();

            CurrentAlerts = new MobileAlertList();
            CurrentEnumerations = _enumerationsCache.Connect();
            CurrentNumerics = _numericsCache.Connect();

            // If the connection gets drop, we need to clear everything and be ready for a new subscription
            MobilityService.WhenAnyValue(x => x.ConnectionStatus)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => ClearCurrentData())
                .DisposeWith(_disposables);

            // Monitor when the authentication status has change to reattempt subscription accordingly
            this.WhenAnyValue(x => x.MobilityService.AuthenticationResult)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // The check and the request run under one lock, so they see the same data
                    // format that Subscribe and Unsubscribe write.
                    lock (_subscriptionLock)
                    {
                        if (_currentlySubscribedDataFormat != MobileDataFormats.mdfNone)
                        {
                            RequestSubscription();
                        }
                    }
                })
                .DisposeWith(_disposables);

            // Monitors patient updates for the subscribed bed, once one arrives we are no longer
            // waiting for the subscription
            MobilityService.PatientUpdateReceived
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(x => x.Patient.Bed.Id.Equals(CurrentSubscribedBedId))
                .Do(x => IsWaitingForSubscription = false)
                .ToPropertyEx(this, x => x.LastPatientUpdate)
                .DisposeWith(_disposables);

            // The patient id follows the last patient update
            this.WhenAnyValue(x => x.LastPatientUpdate)
                .WhereNotNull()
                .Select(x => x.Patient.Info.Id)
                .ToPropertyEx(this, x => x.PatientId)
                .DisposeWith(_disposables);

            // Alert related values follow the current alerts list
            this.WhenAnyValue(x => x.CurrentAlerts)
                .Select(x => x.Count)
                .ToPropertyEx(this, x => x.AlertsCount)
                .DisposeWith(_disposables);

            // This is true when at least one alert is not silenced and has a severity other than
            // matNone. An empty list gives false.
            this.WhenAnyValue(x => x.CurrentAlerts)
                .Select(x =>
                {
                    foreach (var alert in x)
                    {
                        if (!alert.IsSilenced && alert.Severity != MobileAlertTypes.matNone)
                        {
                            return true;
                        }
                    }

                    return false;
                })
                .ToPropertyEx(this, x => x.HasActiveAlarms)
                .DisposeWith(_disposables);

            // A cleared config (null) counts as zero numerics.
            this.WhenAnyValue(x => x.PhysioConfig)
                .Select(x => x == null ? 0 : x.Numerics.Count)
                .ToPropertyEx(this, x => x.NumberOfNumericsManaged)
                .DisposeWith(_disposables);

            // Index 0 is the highest priority only because UpdatesAlerts sorts with _comparer
            // before it assigns the list. An empty list yields null.
            this.WhenAnyValue(x => x.CurrentAlerts)
                .Select(x => x.Count != 0 ? x[0] : null)
                .ToPropertyEx(this, x => x.HighestPriorityAlert)
                .DisposeWith(_disposables);

            // We monitor if Patient Find succeeds or fails in order to try matching the Bed with the
            // Subscription information that we got before
            MobilityService.BedListReceivedSubject
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => TryFindBed())
                .DisposeWith(_disposables);

            // Handles the acknowledgement responses from SmartCentral, as soon as SmartCentral returns a result
            // We can stop waiting and return the control to the user
            MobilityService.AcknowledgeResponseReceived
                .Where(x => StringHelper.IsEqual(x.RequestId, _acknowledgeRequestId))
                .Do(x => _acknowledgeAlarmsSubject.OnNext(x))
                .Subscribe()
                .DisposeWith(_disposables);

            // Gets the available numeric controls and publish when we get a response
            // This allows the user interface to display them if necessary
            MobilityService.NumericControlsResponseReceived
                .Where(x => StringHelper.IsEqual(x.RequestId, _numericControlRequestId))
                .Do(x => _numericControlsSubject.OnNext(x))
                .Subscribe()
                .DisposeWith(_disposables);

            // This will clear the current data when the bed gets closed or the equipment gets busy
            MobilityService.PatientUpdateReceived
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(update => update.Patient)
                .Where(patient => patient.Bed.Status.Value == MobileBedStates.mbsClosed || patient.Equipment.Status.Value == MobileEquipmentStates.mesBusy)
                .Subscribe(x => ClearCurrentData())
                .DisposeWith(_disposables);

            // We keep the Physio Configuration of the subscribed bed
            MobilityService.PhysioConfigReceived
                .Subscribe(OnPhysioConfigReceived)
                .DisposeWith(_disposables);

            // Physio data of the subscribed bed updates the alerts, enumerations and numerics
            MobilityService.PhysioDataReceived
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnPhysioDataReceived)
                .DisposeWith(_disposables);

            // The Sequence Id and Time are only valid while the equipment is ready
            Observable.CombineLatest(
                PhysioData.Select(x => x.Sequence),
                this.WhenAnyValue(x => x.LastPatientUpdate),
                (sequenceId, patientUpdate) => patientUpdate == null || patientUpdate.Patient.Equipment.Status.Value != MobileEquipmentStates.mesReady ? 0 : sequenceId)
                .ToPropertyEx(this, x => x.CurrentSequenceId)
                .DisposeWith(_disposables);

            // CombineLatest emits only after the first physio sample. Until then the property
            // keeps its default value. Afterwards it falls back to MinValue whenever there is no
            // patient update or the equipment is not ready.
            Observable.CombineLatest(
                PhysioData.Select(x => x.Time),
                this.WhenAnyValue(x => x.LastPatientUpdate),
                (time, patientUpdate) => patientUpdate == null || patientUpdate.Patient.Equipment.Status.Value != MobileEquipmentStates.mesReady ? DateTimeOffset.MinValue : time)
                .ToPropertyEx(this, x => x.CurrentPhysioDateTime)
                .DisposeWith(_disposables);

            // We are loading while waiting for the subscription and nothing has gone wrong
            this.WhenAnyValue(
                    x => x.MobilityService.DoesMobilityConnectionExist,
                    x => x.MobilityService.IsSslError,
                    x => x.IsWaitingForSubscription,
                    x => x.MobilityService.ConnectionStatus,
                    x => x.IsBedNotFound,
                    x => x.MobilityService.AuthenticationResult,
                    x => x.LastPatientUpdate,
                    (exists, isSslError, waitingForResponse, connectionStatus, isBedNotFound, authResult, patientUpdate) =>
                    {
                        // mrcUnknown counts as not failed, so loading continues before
                        // authentication has produced a result.
                        var isAuthenticationFailed = !ComparisonHelper.IsOneOf(authResult.ResultCode, MobileResultCodes.mrcUnknown, MobileResultCodes.mrcSuccess);
                        return exists && waitingForResponse
                            && !ComparisonHelper.IsOneOf(connectionStatus, ConnectionStatuses.Disconnected, ConnectionStatuses.Failed)
                            && !IsBedNotFound
                            && !isAuthenticationFailed
                            && !isSslError
                            && (patientUpdate == null || patientUpdate.Patient.Bed.Status.Value == MobileBedStates.mbsOpen);
                    })
                // The service's values change on its own thread and this subscriber's on the main
                // thread; setting IsLoading on the main thread keeps the two from deadlocking.
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsLoading)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Request the creation of a new subscription to Mobility for the given Bed, DataFormat
        /// </summary>
        private void RequestSubscription()
        {
            lock (_subscriptionLock)
            {
                // Without a bed id or an open connection nothing is sent. TryFindBed and the
                // authentication watcher call this again later.
                if (!string.IsNullOrEmpty(CurrentSubscribedBedId) && MobilityService.ConnectionStatus == ConnectionStatuses.Connected)
                {
                    // It is not possible to have more than one active subscription, so Unsubscribe all is implied here
                    MobilityService.SendSubscribeToBedRequest(new MobileSubscriptionInfo
                    {
                        DataTypes = _currentlySubscribedDataFormat,
                        BedId = CurrentSubscribedBedId,
                    }, string.Empty);
                }
            }
        }

        /// <summary>
        /// Update the list of current Alerts attempting to make as few changes as possible.
        /// The goal here is to avoid updating the views unless is absolutely necessary.
        /// </summary>
        private void UpdatesAlerts(MobileAlertList alerts)
        {
            // An empty batch leaves CurrentAlerts untouched, so no property change reaches the
            // views.
            if (alerts.Count == 0)
            {
                return;
            }

            lock (CurrentAlerts)
            {
                // The merge is done on a copy and then assigned as a new instance, so WhenAnyValue
                // sees a new reference and AlertsCount, HasActiveAlarms and HighestPriorityAlert
                // recompute. Changing the list in place would raise no property change.
                var workingAlertsList = new MobileAlertList();
                workingAlertsList.AddRange(CurrentAlerts);

                foreach (var alert in alerts)
                {
                    // Ended alerts are removed, the others are updated or added
                    if (alert.IsEnded)
                    {
                        // RemoveAll drops every entry with this id. An ended alert that is not in
                        // the list changes nothing.
                        workingAlertsList.RemoveAll(x => x.Id == alert.Id);
                    }
                    else
                    {
                        var index = workingAlertsList.FindIndex(x => x.Id == alert.Id);
                        if (index >= 0)
                        {
                            workingAlertsList[index] = alert;
                        }
                        else
                        {
                            workingAlertsList.Add(alert);
                        }
                    }
                }

                // Sorting after every merge keeps the order that HighestPriorityAlert and
                // GetAlertAt depend on.
                workingAlertsList.Sort(_comparer);
                CurrentAlerts = workingAlertsList;
            }
        }

        /// <summary>
        /// This method clears all the current data
        /// </summary>
        private void ClearCurrentData()
        {
            IsBedNotFound = false;
            _enumerationsCache.Clear();
            _numericsCache.Clear();
            PhysioConfig = null;
            // A new list is assigned only when there is something to clear, which avoids a
            // redundant property change.
            lock (CurrentAlerts)
            {
                if (CurrentAlerts.Count > 0)
                {
                    CurrentAlerts = new MobileAlertList();
                }
            }
        }

        #region Bedside Logic
        /// <summary>
        /// Attempt to find a Bed based on the subscription options
        /// If we have a subscribed data format, request the subscription once the bed is found
        /// and flag whether the bed could not be found
        /// </summary>
        private void TryFindBed()
        {
            lock (_subscriptionLock)
            {
                // Lookup runs only while no bed id is known. Once found, the id is kept, and later
                // config responses do not look it up again.
                if (string.IsNullOrEmpty(CurrentSubscribedBedId))
                {
                    CurrentSubscribedBedId = MobilityService.FindBedId(_subscriptionInfo);
                    // If the lookup failed, RequestSubscription itself sends nothing because the
                    // id is empty.
                    if (_currentlySubscribedDataFormat != MobileDataFormats.mdfNone)
                    {
                        RequestSubscription();
                    }

                    // The flag is set after every lookup attempt, whether or not any data format
                    // is subscribed.
                    IsBedNotFound = string.IsNullOrEmpty(CurrentSubscribedBedId);
                }
            }
        }
        #endregion

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops. Retain also reads IsDisposed to refuse new
            // references.
            if (_disposables.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _disposables.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Manual Subscription Management
        /// <summary>
        /// Request a new subscription
        /// Note that if we subscribe to a new type we automatically unsubscribe all other types
        /// Given for any given physio bus we have at most 1 active subscription at any given time
        /// </summary>
        public virtual void Subscribe(BedSubscriptionInfo newSubscription)
        {
            lock (_subscriptionLock)
            {
                // Only the first subscriber starts the waiting state. It ends when a patient
                // update for this bed arrives.
                if (_subscriptions.Count == 0)
                {
                    IsWaitingForSubscription = true;
                }

                // Duplicates are allowed. List.Remove drops only the first match, so an entry
                // added twice needs two Unsubscribe calls.
                _subscriptions.Add(newSubscription);
                MobileDataFormats dataFormat = MobileDataFormats.mdfNone;
                foreach (var item in _subscriptions)
                {
                    dataFormat |= item.DataFormat;
                }

                // If there is no actual change to the subscribed data format
                // Just bail out
                if (_currentlySubscribedDataFormat != dataFormat)
                {
                    _currentlySubscribedDataFormat = dataFormat;
                    RequestSubscription();
                }
            }
        }

        /// <summary>
        /// Request to Unsubscribe from the bed knowing that the client has to be able to identify it
        /// Given we do not have multiple subscriptions at any given time.
        /// </summary>
        public virtual void Unsubscribe(BedSubscriptionInfo originalSubscription)
        {
            lock (_subscriptionLock)
            {
                // An entry that was never subscribed changes nothing.
                if (_subscriptions.Remove(originalSubscription))
                {
                    MobileDataFormats dataFormat = MobileDataFormats.mdfNone;
                    foreach (var item in _subscriptions)
                    {
                        dataFormat |= item.DataFormat;
                    }

                    // If there is no actual change to the subscribed data format
                    // Just bail out
                    if (_currentlySubscribedDataFormat != dataFormat)
                    {
                        _currentlySubscribedDataFormat = dataFormat;
                        RequestSubscription();
                    }
                }
            }
        }

        public virtual void UnsubscribeAll()
        {
            lock (_subscriptionLock)
            {
                // The empty request is sent only when something was subscribed.
                if (_subscriptions.Count > 0)
                {
                    _subscriptions.Clear();
                    MobilityService.SendSubscribeToBedRequest(new MobileSubscriptionInfo
                    {
                        DataTypes = MobileDataFormats.mdfNone,
                        BedId = CurrentSubscribedBedId
                    }, string.Empty);
                }
            }        
        }
        #endregion

        #region Reference Counting
        /// <summary>
        /// False means this instance is disposed, and the caller must not use it.
        /// </summary>
        public bool Retain()
        {
            lock (_retainLock)
            {
                if (_disposables.IsDisposed)
                {
                    return false;
                }
                ++_retainCount;
            }

            return true;
        }

        public void Release()
        {
            lock (_retainLock)
            {
                // When the count reaches zero, the subscriber is removed from the service, its
                // subscriptions are dropped and it is disposed, in that order. After that, Retain
                // returns false.
                --_retainCount;
                if (_retainCount == 0)
                {
                    MobilityService.RemoveBedSubscriber(this);
                    UnsubscribeAll();
                    Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// Compares the new BedSubscriptionInfo, if it matches the subscription, it attempts to merge the new
        /// information individually. Will try to find / subscribe to the new bed if any new information is merged.
        /// </summary>
        /// <param name="subscriptionInfo"></param>
        public void MergedBedSubscriptionInfo(BedSubscriptionInfo subscriptionInfo)
        {
            // Only information for the same bed is merged. The bed is looked up again only when
            // the merge reports a change.
            if (_subscriptionInfo.IsSameBed(subscriptionInfo))
            {
                if (_subscriptionInfo.MergeSubscriptionInfo(subscriptionInfo))
                {
                    TryFindBed();
                }
            }
        }

        /// <summary>
        /// Replaces the old BedSubsctiptionInfo with the new provided information
        /// </summary>
        /// <param name="subscriptionInfo"></param>
        public void UpdateBedSubscriptionInfo(BedSubscriptionInfo subscriptionInfo)
        {
            // Information for a different bed is ignored.
            if (_subscriptionInfo.IsSameBed(subscriptionInfo))
            {
                _subscriptionInfo = subscriptionInfo;
                TryFindBed();
            }
        }

        #region Alert Management
        /// <summary>
        /// This gets the alert at a given position, this method is use to give context for alert actions,
        /// is recommended to do this once, when the action menu is invoked, to avoid race conditions
        /// </summary>
        public MobileAlert GetAlertAt(int position)
        {
            lock (CurrentAlerts)
            {
                if (position >= 0 && position < CurrentAlerts.Count)
                {
                    return CurrentAlerts[position];
                }

                return null;
            }
        }
        #endregion

        /// <summary>
        /// This initiate the acknowledge of all the current alarms flags and generate
        /// and request id to filter out the response when we receive a MobileAcknowledgeAlarm
        /// </summary>
        public virtual void AcknowledgeAlarms()
        {
            // A fresh id on every call means responses to earlier acknowledge requests no longer
            // match the filter in the constructor. Only the latest request reaches
            // AcknowledgeResponseReceived.
            _acknowledgeRequestId = Guid.NewGuid().ToString("D");

            var guidList = new GuidList();
            var currentAlerts = new MobileAlertList();

            lock (CurrentAlerts)
            {
                // Only the reference is taken. UpdatesAlerts replaces CurrentAlerts instead of
                // mutating it, so this list stays the same while the ids are read.
                currentAlerts = CurrentAlerts;
            }

            // Every current alert is acknowledged, silenced ones included.
            guidList.AddRange(currentAlerts.Select(x => x.Id));
            MobilityService.SendAcknowledgeRequest(CurrentSubscribedBedId, guidList, _acknowledgeRequestId);
        }

        /// <summary>
        /// This initiate the request to get the available controls for a given Numeric
        /// MobileNumericControlRequestTypes.mncrtGetControls is the default value should
        /// shall not cause any change on the current bed.
        /// </summary>
        public virtual void GetAvailableNumericControls(string numericId)
        {
            if (!string.IsNullOrEmpty(numericId))
            {
                // GetAvailableNumericControls and InvokeNumericControl share this id, so only the
                // most recent of either call is published.
                _numericControlRequestId = Guid.NewGuid().ToString("D");
                MobilityService.SendNumericControlsRequest(CurrentSubscribedBedId, numericId, _numericControlRequestId,
                    MobileNumericControlRequestTypes.mncrtGetControls, new List<MobileNumericAction>());
            }
        }

        /// <summary>
        /// This invokes the Numeric Action on the Bed and is reflected here, the values
        /// are stored at the Observable object returned by the NumericControlsResponseReceived
        /// </summary>
        public virtual void InvokeNumericControl(string numericId, List<MobileNumericAction> actions)
        {
            if (!string.IsNullOrEmpty(numericId))
            {
                _numericControlRequestId = Guid.NewGuid().ToString("D");
                MobilityService.SendNumericControlsRequest(CurrentSubscribedBedId, numericId, _numericControlRequestId,
                    MobileNumericControlRequestTypes.mncrtInvokeAction, actions);
            }
        }

        private void OnPhysioConfigReceived(MobilePhysioConfigResponse configResponse)
        {
            // If we see a physio config from some other bed we just ignore it
            if (configResponse.PhysioConfig.BedId.Equals(CurrentSubscribedBedId))
            {
                // Clear outdated objects
                var enumIds = configResponse.PhysioConfig.Enumerations.Select(x => x.Id);
                // These are cached keys that the new config no longer lists.
                var outdatedEnumerations = _enumerationsCache.Keys.Except(enumIds);
                _enumerationsCache.RemoveKeys(outdatedEnumerations);

                // Clear outdated objects
                var numericsDictionary = new Dictionary<Guid, int>();
                // Only the ids are used afterwards. If an id repeats, the last index wins.
                for (var i = 0; i < configResponse.PhysioConfig.Numerics.Count; i++)
                {
                    var numeric = configResponse.PhysioConfig.Numerics[i];
                    numericsDictionary[numeric.Id] = i;
                }

                // Numerics missing from the new config are removed, so the cache holds only ids
                // the config knows.
                var numericsIds = numericsDictionary.Keys;
                var outdatedNumerics = _numericsCache.Keys.Except(numericsIds);
                _numericsCache.RemoveKeys(outdatedNumerics);

                // Store the Configuration internally
                PhysioConfig = configResponse.PhysioConfig;
            }
        }

        private void OnPhysioDataReceived(MobilePhysioDataResponse physioDataResponse)
        {
            // If we see a physio data from some other bed we just ignore it
            if (physioDataResponse.PhysioData.BedId.Equals(CurrentSubscribedBedId))
            {
                // Physio data that arrives before the config is dropped entirely, alerts included.
                // Nothing from it is buffered.
                if (PhysioConfig == null)
                {
                    // We do not know anything about the bed yet, just bail out
                    return;
                }

                // Alerts are merged first, then the caches, then the data is published. PhysioData
                // subscribers, including the sequence and time properties, therefore see alerts
                // and caches already updated for this sample.
                UpdatesAlerts(physioDataResponse.PhysioData.Alerts);

                // Update Internals
                _enumerationsCache.AddOrUpdate(physioDataResponse.PhysioData.Enumerations);
                _numericsCache.AddOrUpdate(physioDataResponse.PhysioData.Numerics);

                _physioDataSubject.OnNext(physioDataResponse.PhysioData);
            }
        }
    }
}
