/*
 * Shows one care event in a popup and lets the user act on it. The displayed event lives in a
 * behavior subject, and each non-null event pushed into it recomputes the button and indicator
 * flags on the main scheduler. Review-only events get their content from event-info pushes. Other
 * events are refreshed from database-change notifications and also watch status and user-settings
 * responses. Button commands first mark the event read, then send a tracked status update through
 * the progress dialog or navigate elsewhere. Closing is signalled through a dismiss stream the
 * view observes, and InitializeViewModel loads the event and decides whether the popup stays open.
 */
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.CareTouch.Business.Resources.Resx;

namespace Zentevik.CareTouch.Business
{
	/// <summary>
	/// The constructor dereferences popupDetails.EventToDisplay straight away, so the arguments
	/// must carry a non-null event. The same arguments object is updated in place as fresher copies
	/// of the event arrive.
	/// </summary>
	public class EventDetailsPopupViewModel : BaseViewModel
    {
        #region ObservableAsProperties

        [ObservableAsProperty]
        public bool IsLoadingIndicatorVisible { get; }

        [ObservableAsProperty]
        public bool IsActionButtonLayoutVisible { get; }

        [ObservableAsProperty]
        public bool IsAcceptButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsAcceptButtonEnabled { get; }

        [ObservableAsProperty]
        public bool IsEscalateButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsEscalateButtonEnabled { get; }

        [ObservableAsProperty]
        public bool IsCallbackButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsLiveViewButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsAttachButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsNavigateToStatusButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsSaveWavestripButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsBedLabelClickable { get; }

        #endregion

        #region Access

        /// <summary>
        /// Started when a status update is sent. Its Dismissed stream, subscribed in the
        /// constructor, decides whether the popup closes or an error alert is shown.
        /// </summary>
        public ProgressDialogViewModel ProgressDialog { get; private set; } = new ProgressDialogViewModel(5000);

        #endregion

        #region Properties

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AcceptEventCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> EscalateEventCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LiveViewEventCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CallbackEventCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AttachEventCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NavigateToStatusEventCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PopupClosedCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveWavestripCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NavigateToBedInfoCommand { get; }
        /// <summary>
        /// Backed by a plain Subject, so a subscriber only sees dismiss requests made after it
        /// subscribed. Nothing is replayed to late subscribers.
        /// </summary>
        public IObservable<bool> DismissPopup
        {
            get
            {
                return _dismissPopupSubject.ObserveOn(_mainScheduler);
            }
        }

        /// <summary>
        /// The behavior subject starts at null, which is filtered out here. Once an event has been
        /// loaded, each new subscriber immediately receives the current event.
        /// </summary>
        public IObservable<EventInfo> EventToDisplay
        {
            get
            {
                return _displayedEventSubject.Where(x => x != null).ObserveOn(_mainScheduler);
            }
        }
        #endregion

        #region Members

        private readonly IScheduler _mainScheduler;
        private readonly IDeviceInfoHelper _deviceInfo;
        private readonly CareTouchCommunicationService _commService;
        private readonly MobilityConnectionService _mobilityCommService;
        private readonly AuthenticationMgr _authMgr;
        private readonly CareTouchProvider _provider;
        private readonly ApplicationState _appState = ApplicationState.Instance;
        private readonly EventDetailsPopupArguments _popupSettings;
        private readonly Subject<bool> _dismissPopupSubject = new Subject<bool>();
        private readonly BehaviorSubject<EventInfo> _displayedEventSubject = new BehaviorSubject<EventInfo>(null);
        /// <summary>
        /// Holds the id of the last Accept, Escalate or Callback update. Only status responses
        /// carrying this id are treated as answers to it. It stays empty until the first update is
        /// sent.
        /// </summary>
        private string _lastRequestId = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Pulls the shared service singletons and resolver instances, so production callers only
        /// supply the popup arguments.
        /// </summary>
        public EventDetailsPopupViewModel(EventDetailsPopupArguments popupDetails) :
            this(popupDetails,
                RxApp.MainThreadScheduler,
                CareTouchCommunicationService.Instance,
                MobilityConnectionService.Instance,
                CareTouchProvider.Instance,
                ComponentResolver.Resolve<AuthenticationMgr>(),
                ComponentResolver.ResolveInterface<IDeviceInfoHelper>())
        {
        }

        public EventDetailsPopupViewModel(EventDetailsPopupArguments popupDetails, IScheduler mainScheduler, CareTouchCommunicationService commService, MobilityConnectionService mobilityCommService, CareTouchProvider provider, AuthenticationMgr authMgr, IDeviceInfoHelper deviceInfo)
        {
            _mainScheduler = mainScheduler;
            _deviceInfo = deviceInfo;
            _popupSettings = popupDetails;
            _commService = commService;
            _mobilityCommService = mobilityCommService;
            _authMgr = authMgr;
            _provider = provider;

            // The event-source subscriptions are chosen once, from the event as passed in. An
            // event that later changes its review-only flag keeps the original wiring.
            if (_popupSettings.EventToDisplay.IsReviewOnly)
            {
                _commService.EventInfoReceived.Subscribe(OnEventInfoReceived).DisposeWith(Disposables);
            }
            else
            {
                _provider.DatabaseDataChanged += OnDatabaseDataChanged;
                _commService.EventStatusResponseReceived.Subscribe(OnStatusResponseReceived).DisposeWith(Disposables);
                _commService.UserSettingsResponseReceived.Subscribe(OnUserSettingsReceived).DisposeWith(Disposables);

            }

            // While the event is incomplete, a details request is outstanding (see
            // VerifyFullEventDisplayed), so the loading indicator stays up until a complete event
            // is pushed.
            EventToDisplay.Select(eventInfo => !eventInfo.IsComplete).ToPropertyEx(this, x => x.IsLoadingIndicatorVisible).DisposeWith(Disposables);

            EventToDisplay.Select(eventInfo => _popupSettings.DisplayActions).ToPropertyEx(this, x => x.IsActionButtonLayoutVisible).DisposeWith(Disposables);

            // CombineLatest emits only after both sources have produced a value. After that, it
            // re-evaluates whenever either the event or the watched DisabledFeatures value emits.
            EventToDisplay.CombineLatest(this.WhenAnyValue(x => x._authMgr.DisabledFeatures),
                            (eventInfo, disabledFeatures) =>
                            EventMessageHelper.ShouldDisplayAttachButton(eventInfo) && (!disabledFeatures.HasFlag(ExcludedFeatures.Notes)))
                        .ToPropertyEx(this, x => x.IsAttachButtonVisible).DisposeWith(Disposables);
            // Visibility and enablement are separate. An inactive event that offers Accept shows
            // the button, but it is disabled because IsAcceptButtonEnabled follows IsActiveEvent.
            EventToDisplay.Select(eventInfo => eventInfo.IsComplete && eventInfo.Actions.ContainsKey(EventActions.Accept) && !eventInfo.IsReviewOnly).ToPropertyEx(this, x => x.IsAcceptButtonVisible).DisposeWith(Disposables);
            EventToDisplay.Select(eventInfo => eventInfo.IsActiveEvent).ToPropertyEx(this, x => x.IsAcceptButtonEnabled).DisposeWith(Disposables);
            EventToDisplay.Select(eventInfo => eventInfo.IsComplete && eventInfo.Actions.ContainsKey(EventActions.Escalate) && !eventInfo.IsReviewOnly).ToPropertyEx(this, x => x.IsEscalateButtonVisible).DisposeWith(Disposables);
            // Escalation also needs the event's own CanEscalate flag, on top of being active.
            EventToDisplay.Select(eventInfo => eventInfo.IsActiveEvent && eventInfo.CanEscalate).ToPropertyEx(this, x => x.IsEscalateButtonEnabled).DisposeWith(Disposables);
            EventToDisplay.Select(eventInfo => IsCallbackButtonAvailable(eventInfo)).ToPropertyEx(this, x => x.IsCallbackButtonVisible).DisposeWith(Disposables);
            EventToDisplay.Select(eventInfo => IsLiveViewFeatureAvailable(eventInfo)).ToPropertyEx(this, x => x.IsLiveViewButtonVisible).DisposeWith(Disposables);
            EventToDisplay.Select(eventInfo => eventInfo.IsComplete && eventInfo.Actions.ContainsKey(EventActions.NavigateToNursingCommunication)).ToPropertyEx(this, x => x.IsNavigateToStatusButtonVisible).DisposeWith(Disposables);
            // This flag also serves as the can-execute signal of NavigateToBedInfoCommand. A blank
            // bed label, or a popup without actions or live view, therefore disables that command
            // as well.
            EventToDisplay.Select(eventInfo => (!string.IsNullOrEmpty(eventInfo.GetDisplayBedLabel()) && _popupSettings.DisplayLiveViewAction && _popupSettings.DisplayActions)).ToPropertyEx(this, x => x.IsBedLabelClickable).DisposeWith(Disposables);
            // Unlike the other action buttons, this one does not require IsComplete. It depends
            // only on the TakeSnapshot action key and the reported PicVersion.
            EventToDisplay.CombineLatest(this.WhenAnyValue(x => x._mobilityCommService.PicVersion),
                            (eventInfo, picVersion) => eventInfo.Actions.ContainsKey(EventActions.TakeSnapshot) && (picVersion >= 3.4))
                            .ToPropertyEx(this, x => x.IsSaveWavestripButtonVisible).DisposeWith(Disposables);


            // The popup auto-closes when an event opened from the current list stops being
            // current, but only if the server settings enable auto-closing of handled events.
            EventToDisplay
                .Where(eventInfo => eventInfo.IsCurrentEvent == false && _popupSettings.IsLaunchedFromCurrent)
                .Subscribe(x =>
                {
                    if (EventMessageHelper.IsAutoCloseHandledEvents(_provider.GetServerSettings()))
                        _dismissPopupSubject.OnNext(true);
                }).DisposeWith(Disposables);

            // A Manual dismissal is what SendUserActionUpdate and a successful status response
            // produce, so it closes the popup. A Failure dismissal shows its own text, falling
            // back to a generic send error. Any other reason does nothing.
            ProgressDialog.Dismissed.Subscribe((dismissArgs) =>
            {
                switch (dismissArgs.DismissReason)
                {
                    case ProgressDialogDismissStatuses.Manual:
                        _dismissPopupSubject.OnNext(true);
                        break;
                    case ProgressDialogDismissStatuses.Failure:
                        string message = string.IsNullOrEmpty(dismissArgs.DismissText) ? AppResx.ErrorsUnableToSend : dismissArgs.DismissText;
                        AlertHandler.ShowAlert(AppResx.ApplicationError, message, AppResx.ApplicationOk);
                        break;
                    case ProgressDialogDismissStatuses.TimedOut:
                        AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsNoResponse, AppResx.ApplicationOk);
                        break;
                    default:
                        break;
                }
            }).DisposeWith(Disposables);

            // Only NavigateToBedInfoCommand has a can-execute condition. The other commands are
            // always executable, and their handlers guard themselves.
            AcceptEventCommand = ReactiveCommand.Create(() => { OnAcceptClicked(); });

            EscalateEventCommand = ReactiveCommand.Create(() => { OnEscalateClicked(); });
            LiveViewEventCommand = ReactiveCommand.Create(() => { OnLiveViewClicked(); });

            CallbackEventCommand = ReactiveCommand.Create(() => { OnCallbackClicked(); });

            AttachEventCommand = ReactiveCommand.Create(() => { OnAttachEventClicked(); });

            NavigateToStatusEventCommand = ReactiveCommand.Create(() => { OnNavigateToStatusClicked(); });

            PopupClosedCommand = ReactiveCommand.Create(() => { OnClosePopupClicked(); });

            SaveWavestripCommand = ReactiveCommand.Create(() => { OnSaveWavestripClicked(); });

            NavigateToBedInfoCommand = ReactiveCommand.Create(() => { OnNavigateToBedInfoClicked(); }, this.WhenAnyValue(x => x.IsBedLabelClickable));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Popups opened automatically rather than by the user are not marked read just by being
        /// shown. These subscriptions go into HiddenStateDisposables, a separate collection from
        /// the constructor's Disposables.
        /// </summary>
        public override void OnViewVisible()
        {
            if (_popupSettings.IsUserSelected)
                SetEventRead();

            _commService.ConnectionStatusChanged.Subscribe(OnConnectionStatusChanged).DisposeWith(HiddenStateDisposables);
            _commService.AuthenticationResponseReceived.Subscribe(OnAuthenticationReceived).DisposeWith(HiddenStateDisposables);
        }

        /// <summary>
        /// Ends any pending progress display when the view is hidden.
        /// </summary>
        public override void OnViewHidden()
        {
            ProgressDialog.Dismiss();
        }

        /// <summary>
        /// Returns false when the popup should not stay open. In each such case a dismiss request
        /// or an alert has already been issued.
        /// </summary>
        public bool InitializeViewModel()
        {
            bool rc = LoadEventDetails();

            if (!rc)
                return rc;

            // An auto-opened popup for the disconnect event closes at once when that event is no
            // longer current. A user-selected popup for the same event stays open.
            if (_popupSettings.IsUserSelected == false && _popupSettings.EventToDisplay.EventId == _appState.DisconnectEventId && !_popupSettings.EventToDisplay.IsCurrentEvent)
            {
                _dismissPopupSubject.OnNext(true);
                return false;
            }

            // The same auto-close rule as the constructor's subscription, checked once against the
            // freshly loaded event.
            if (EventMessageHelper.IsAutoCloseHandledEvents(_provider.GetServerSettings()))
            {
                if (_popupSettings.IsLaunchedFromCurrent && !_popupSettings.EventToDisplay.IsCurrentEvent)
                {
                    _dismissPopupSubject.OnNext(true);
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Private Methods

        private bool LoadEventDetails()
        {
            // Prefers the provider's stored copy of the event. If the provider has none, the event
            // already held in the arguments is kept.
            _popupSettings.EventToDisplay = _provider.GetEvent(_popupSettings.EventToDisplay.EventId) ?? _popupSettings.EventToDisplay;

            // The event is pushed before the null check. A null value is harmless here because
            // EventToDisplay filters nulls out.
            _displayedEventSubject.OnNext(_popupSettings.EventToDisplay);

            if (_popupSettings.EventToDisplay == null)
            {
                AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsEventUnavailable, "");
                _dismissPopupSubject.OnNext(true);
                return false;
            }

            // Requests full details only when the loaded event is incomplete.
            VerifyFullEventDisplayed();

            return true;
        }

        /// <summary>
        /// With the default empty request id, the update is not tied to _lastRequestId tracking.
        /// SetEventRead relies on this.
        /// </summary>
        private EventStatusUpdate CreateEventUpdateRequest(EventActions action, Guid eventId, string requestId = "")
        {
            EventStatusUpdate request = new EventStatusUpdate(requestId)
            {
                Action = action,
                EventIds = new Zentevik.Platform.GuidList { eventId },
                Username = _authMgr.Username,
                DeviceDisplayName = _deviceInfo.GetDeviceDisplayName()
            };

            return request;
        }

        /// <summary>
        /// Does nothing for inactive events. Example: accepting an active event starts the progress
        /// dialog, sends an update under a fresh GUID, and waits for OnStatusResponseReceived to
        /// dismiss the dialog.
        /// </summary>
        private void SendUserActionUpdate(EventActions action)
        {
            if (_popupSettings.EventToDisplay != null && _popupSettings.EventToDisplay.IsActiveEvent == true)
            {
                ProgressDialog.Start();

                // The disconnect event is never sent to the server. It is marked historic locally,
                // and the Manual dismissal closes the popup through the Dismissed handler.
                if (_popupSettings.EventToDisplay.EventId == _appState.DisconnectEventId)
                {
                    _provider.SetHistoric(_popupSettings.EventToDisplay.EventId);
                    ProgressDialog.Dismiss(ProgressDialogDismissStatuses.Manual);
                }
                else
                {
                    _lastRequestId = Guid.NewGuid().ToString();

                    EventStatusUpdate updateRequest = CreateEventUpdateRequest(action, _popupSettings.EventToDisplay.EventId, _lastRequestId);
                    _commService.SendMessage(updateRequest);
                }

                // The ringtone stops in both branches, right after the request is made, without
                // waiting for the server's answer.
                _commService.RingtoneMgr.StopRingtone(_popupSettings.EventToDisplay.EventId);
            }
        }

        /// <summary>
        /// Runs at most once per event copy, because it returns early when IsRead is already set.
        /// Every button handler calls it first.
        /// </summary>
        private void SetEventRead()
        {
            if (_popupSettings.EventToDisplay != null && (_popupSettings.EventToDisplay.IsRead == false))
            {
                _popupSettings.EventToDisplay.IsRead = true;
                // Review-only events are stored whole and never reported to the server. Other
                // events are flagged read locally and then sent a SetRead update.
                if (_popupSettings.EventToDisplay.IsReviewOnly == true)
                {
                    _provider.StoreEvent(_popupSettings.EventToDisplay);
                }
                else
                {
                    _provider.SetRead(_popupSettings.EventToDisplay.EventId);
                }

                if (_popupSettings.EventToDisplay.IsReviewOnly == false)
                {
                    EventStatusUpdate updateRequest = CreateEventUpdateRequest(EventActions.SetRead, _popupSettings.EventToDisplay.EventId);
                    _commService.SendMessage(updateRequest);
                }
            }
        }

        /// <summary>
        /// The Display action's value is a lifetime in minutes, counted from ReceiveDate. Example:
        /// with a value of "15", an event received 10 minutes ago gives 10 &lt;= 15, so true; one
        /// received 20 minutes ago gives false.
        /// </summary>
        private bool IsLiveViewFeatureAvailable(EventInfo eventInfo)
        {
            if (_popupSettings.DisplayLiveViewAction && eventInfo.IsComplete && eventInfo.Actions.ContainsKey(EventActions.Display) && _mobilityCommService.DoesMobilityConnectionExist)
            {
                string expiryTime = eventInfo.Actions[EventActions.Display];
                // NumberStyles.None rejects signs and surrounding spaces. A value such as "-5" or
                // " 15" fails to parse and falls into the no-expiry branch.
                if (Int32.TryParse(expiryTime, NumberStyles.None, CultureInfo.InvariantCulture, out int minutesToExpiry))
                {
                    DateTime receiveDate = eventInfo.ReceiveDate.UtcDateTime;
                    DateTime now = DateTime.UtcNow;

                    // The cast truncates toward zero, so 15.9 minutes counts as 15 and still
                    // passes a limit of 15.
                    int minutesSinceReceipt = (int)now.Subtract(receiveDate).TotalMinutes;

                    return (minutesSinceReceipt <= minutesToExpiry);
                }
                else
                {
                    // minutes remaining is empty/missing, meaning do not expire
                    return true;
                }
            }

            return false;
        }

        private static bool IsCallbackButtonAvailable(EventInfo eventInfo)
        {
            return (eventInfo.IsComplete && eventInfo.Actions.ContainsKey(EventActions.Callback));
        }

        /// <summary>
        /// Review-only and normal events use different generic request names, but both send the
        /// event id under the GetEventDetails type. The full event later arrives through the
        /// database-change or event-info path.
        /// </summary>
        private void VerifyFullEventDisplayed()
        {
            // If the displayed event is not complete, proceed to request the full details from the server.
            if (_popupSettings.EventToDisplay.IsComplete == false)
            {
                GenericRequest request;
                if (_popupSettings.EventToDisplay.IsReviewOnly == true)
                {
                    request = new GenericRequest("GetPatientReviewEventDetailsRequest", GenericRequestTypes.GetEventDetails);
                }
                else
                {
                    request = new GenericRequest("GenericRequestGetEventDetails", GenericRequestTypes.GetEventDetails);
                }

                request.Id = _popupSettings.EventToDisplay.EventId;
                _commService.SendMessage(request);
            }
        }

        /// <summary>
        /// Copies location, unit, institution and alias data from the event into bed-subscription
        /// arguments. Callers overwrite the Information tab chosen here when they need a different
        /// start tab.
        /// </summary>
        private SinglePatientViewArguments GetSpvNavigationArgs()
        {
            BedSubscriptionInfo bedInfo = new BedSubscriptionInfo();
            bedInfo.BedLabel = _popupSettings.EventToDisplay.Location;
            bedInfo.MobileBedLabel = _popupSettings.EventToDisplay.MobileLocation;
            bedInfo.UnitLabel = _popupSettings.EventToDisplay.Zone;
            bedInfo.InstitutionName = _popupSettings.EventToDisplay.Institution;
            bedInfo.BedAliases = _popupSettings.EventToDisplay.LocationAliases;
            bedInfo.UnitAliases = _popupSettings.EventToDisplay.ZoneAliases;
            bedInfo.InstitutionAliases = _popupSettings.EventToDisplay.InstitutionAliases;

            return new SinglePatientViewArguments
            {
                InitialSelectedTab = SinglePatientViewTabs.Information,
                BedInfo = bedInfo,
                PatientId = _popupSettings.EventToDisplay.PatientUniqueId,
                PatientDisplayName = _popupSettings.EventToDisplay.PatientDisplayName,
            };
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Detaching the provider event matters here. Otherwise the provider's event would keep
        /// referencing this view model and keep calling OnDatabaseDataChanged after disposal.
        /// </summary>
        protected override void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                _provider.DatabaseDataChanged -= OnDatabaseDataChanged;
                ProgressDialog.Dispose();
            }

            base.Dispose(isCalledByUser);
        }

        /// <summary>
        /// A reconnect while a request is pending ends that request as a failure. No message is
        /// passed, so the alert falls back to the generic send error when DismissText is empty.
        /// </summary>
        private void OnConnectionStatusChanged(ConnectionUpdateArgs args)
        {
            if (ProgressDialog.IsShowing && args.Status == ConnectionStatuses.Connected)
            {
                ProgressDialog.Dismiss(ProgressDialogDismissStatuses.Failure);
            }
        }

        /// <summary>
        /// Work is moved onto the main scheduler before the event is reloaded. A null AffectedItems
        /// list is treated as a change that may include this event.
        /// </summary>
        private void OnDatabaseDataChanged(object sender, DatabaseDataChangedArgs args)
        {
            if (args.UpdatedTables.HasFlag(DatabaseTables.Events))
            {
                _mainScheduler.Schedule(() =>
                {
                    if (args.AffectedItems == null || args.AffectedItems.Contains(_popupSettings.EventToDisplay.EventId))
                    {
                        LoadEventDetails();
                    }
                });
            }
        }

        /// <summary>
        /// After a successful authentication, the details request is repeated if the event is still
        /// incomplete.
        /// </summary>
        private void OnAuthenticationReceived(EventAuthenticationResponse authResponse)
        {
            if (authResponse.Result.Result == EventResults.Success)
            {
                VerifyFullEventDisplayed();
            }
        }

        private void OnAcceptClicked()
        {
            SetEventRead();
            SendUserActionUpdate(EventActions.Accept);
        }

        private void OnEscalateClicked()
        {
            SetEventRead();
            SendUserActionUpdate(EventActions.Escalate);
        }

        /// <summary>
        /// The Callback action's value is the number to dial. The status update is sent only when
        /// StartVoiceCall reports that the call started.
        /// </summary>
        private void OnCallbackClicked()
        {
            SetEventRead();
            if (_popupSettings.EventToDisplay != null && _popupSettings.EventToDisplay.Actions.TryGetValue(EventActions.Callback, out string phoneNumberToCall))
            {
                if (_deviceInfo.StartVoiceCall(phoneNumberToCall))
                {
                    SendUserActionUpdate(EventActions.Callback);
                }
            }
        }

        private void OnAttachEventClicked()
        {
            SetEventRead();
            TextMessagesScreenArguments args = new TextMessagesScreenArguments();
            args.AttachedEvent = _popupSettings.EventToDisplay;
            NavigationMgr.DisplayTextMessagesScreen(args);
        }

        /// <summary>
        /// Unlike the other handlers, this one does not null-check EventToDisplay. It marks the
        /// event historic, without any server request, and then closes the popup.
        /// </summary>
        private void OnNavigateToStatusClicked()
        {
            SetEventRead();

            NavigationMgr.DisplayStatusScreen();
            _provider.SetHistoric(_popupSettings.EventToDisplay.EventId);
            _dismissPopupSubject.OnNext(true);
        }

        private void OnNavigateToBedInfoClicked()
        {
            SetEventRead();

            if (_popupSettings.EventToDisplay != null)
            {
                SinglePatientViewArguments spvArgs = GetSpvNavigationArgs();
                spvArgs.InitialSelectedTab = SinglePatientViewTabs.Information;
                NavigationMgr.DisplaySinglePatientViewScreen(spvArgs);
            }
        }

        private void OnLiveViewClicked()
        {
            SetEventRead();

            if (_popupSettings.EventToDisplay != null)
            {
                SinglePatientViewArguments spvArgs = GetSpvNavigationArgs();
                spvArgs.InitialSelectedTab = SinglePatientViewTabs.Vitals;
                NavigationMgr.DisplaySinglePatientViewScreen(spvArgs);
            }
        }

        /// <summary>
        /// A response counts only if both the event id and the request id match the last sent
        /// update. Success closes the popup through a Manual dismissal. Failure shows the server's
        /// text, or a generic message when that text is empty.
        /// </summary>
        private void OnStatusResponseReceived(EventStatusResponse statusResponse)
        {
            if (_popupSettings.EventToDisplay != null && _popupSettings.EventToDisplay.EventId == statusResponse.EventId && _lastRequestId == statusResponse.RequestId)
            {
                if (statusResponse.Result.Result == EventResults.Success)
                {
                    ProgressDialog.Dismiss(ProgressDialogDismissStatuses.Manual);
                }
                else
                {
                    string failureMessage = statusResponse.Result.ResultText;
                    if (string.IsNullOrEmpty(failureMessage))
                    {
                        failureMessage = AppResx.ErrorUnableToProcess;
                    }
                    ProgressDialog.Dismiss(ProgressDialogDismissStatuses.Failure, failureMessage);
                }
            }
        }

        /// <summary>
        /// Closes the popup for a Profile event when the settings name neither a delegate nor a
        /// delegator. Null and Guid.Empty ids are both treated as not set.
        /// </summary>
        private void OnUserSettingsReceived(EventUserSettingsResponse userSettings)
        {
            if ((userSettings.Delegate == null) || (userSettings.Delegate.Id == Guid.Empty))
            {
                if ((userSettings.Delegator == null) || (userSettings.Delegator.Id == Guid.Empty))
                {
                    if ((_popupSettings.EventToDisplay != null) && (_popupSettings.EventToDisplay.Kind == EventKinds.Profile))
                    {
                        _dismissPopupSubject.OnNext(true);
                    }
                }
            }
        }

        // this is to display a patient review (low priority) event content
        private void OnEventInfoReceived(EventInfo eventInfo)
        {
            if (_popupSettings.EventToDisplay.EventId == eventInfo.EventId && eventInfo.IsReviewOnly)
            {
                // The incoming object replaces the held event, so the local read flag is copied
                // over first. Otherwise a read event would appear unread again.
                eventInfo.IsRead = _popupSettings.EventToDisplay.IsRead;
                _popupSettings.EventToDisplay = eventInfo;
                _displayedEventSubject.OnNext(_popupSettings.EventToDisplay);
            }
        }

        /// <summary>
        /// Marks the event read even when the user only closes the popup.
        /// </summary>
        private void OnClosePopupClicked()
        {
            SetEventRead();
            _dismissPopupSubject.OnNext(true);
        }

        /// <summary>
        /// Opens the wavestrip save screen, filled with the event's time, alert id, source patient
        /// id, stay id and text as the default title.
        /// </summary>
        private void OnSaveWavestripClicked()
        {
            SetEventRead();

            if (_popupSettings.EventToDisplay != null)
            {
                var args = new SaveWavestripArguments()
                {
                    Timestamp = _popupSettings.EventToDisplay.EventTime,
                    AlarmId = _popupSettings.EventToDisplay.AlertId.ToString(),
                    PatientId = _popupSettings.EventToDisplay.SourcePatientId,
                    StayId = _popupSettings.EventToDisplay.StayId,
                    DefaultTitle = _popupSettings.EventToDisplay.Text
                };

                NavigationMgr.DisplaySaveWavestripScreen(args);
            }
        }
        #endregion
    }
}
