/*
 * Keeps an ordered, sortable list of events for one of several screen modes and tells the list
 * view about each change through index-based observables. Reloads are queued on an ordered
 * background scheduler that reads the provider and then hands the result to the main scheduler,
 * which alone changes the list, either replacing it whole or merging and removing single events.
 * In the review mode of a bed's screen the list instead comes from a server request for the bed's
 * patient, whose id is kept current from bed subscriber updates, bed info responses and
 * authentication responses; only the response to the latest request id is used. Selection, the
 * action bar and the details popup share the list's state. OnViewVisible and OnViewHidden set up
 * and tear down the subscriptions, pending reloads and a retained popup.
 */
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
    public partial class EventsViewModel : BaseViewModel
    {
        /// <summary>
        /// Counts the events now in the list, not those the provider holds.
        /// </summary>
        public int EventCount => _events.Count;

        /// <summary>
        /// True only on the ExactLocation screen when the server version reaches the Plessie
        /// interface version. It is recomputed whenever ServerVersion changes, so a screen can
        /// switch between local and server-provided events while open.
        /// </summary>
        [ObservableAsProperty]
        private bool IsPlessieEventReview { get; }

        /// <summary>
        /// Patient whose events are requested from the server in review mode. It starts as the
        /// argument's patient id and is replaced by bed info responses or by the bed's patient when
        /// the list follows the bed.
        /// </summary>
        [Reactive]
        private string NotificationPatientId { get; set; }

        /// <summary>
        /// Last patient reported by the bed subscriber. It starts empty so the first real update
        /// always differs from it.
        /// </summary>
        [Reactive]
        private MobilePatientInfo MobilityPatient { get; set; }

        /// <summary>
        /// Only work scheduled here changes _events and raises the list notifications.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Runs queued UpdateEvents calls one after another. Each queued call's disposable goes
        /// into _backgroundTasks so it can be cancelled.
        /// </summary>
        private readonly IScheduler _orderedTaskScheduler;
        private readonly LocalizationMgr _localize;
        private readonly CareTouchCommunicationService _commService;
        private readonly CareTouchProvider _provider;
        /// <summary>
        /// Shared by every binary search and sort in this class. SetSortOrder changes its SortOrder
        /// in place, so later inserts follow the new order.
        /// </summary>
        private readonly EventInfoComparer _comparer;
        private readonly EventsListViewArguments _viewSettings;

        /// <summary>
        /// Disposed together with the view model. It is subscribed only while the view is visible.
        /// </summary>
        private readonly ISingleBedSubscriberHandle _subscriberHandle;
        private readonly SingleBedSubscriber _bedSubscriber;

        /// <summary>
        /// Read once at construction; a later change of the device time format is not picked up by
        /// open lists.
        /// </summary>
        private readonly bool _isMilitaryTime;

        // Events variables
        private readonly OrderedDictionary<Guid, EventInfo> _events;
        /// <summary>
        /// Ids of the rows the user has selected. It can hold ids no longer in the list until
        /// Remove or Set drops them.
        /// </summary>
        private readonly GuidHashSet _selectedEvents;
        /// <summary>
        /// Pending queued reloads. Clearing it cancels those not yet run: on a full reload, because
        /// it supersedes them, and on hiding the view.
        /// </summary>
        private readonly CompositeDisposable _backgroundTasks;
        /// <summary>
        /// Id of the last patient events request; responses carrying any other id are ignored.
        /// </summary>
        private string _requestId;
        /// <summary>
        /// Popup that was open when the view was hidden. It is shown again on the next
        /// OnViewVisible unless TryDisplayEvent cleared it first.
        /// </summary>
        private EventDetailsPopupArguments _retainedPopupWindow;
        /// <summary>
        /// While true the action bar stays hidden and ClearSelected does nothing, so hiding the
        /// view keeps the user's selection.
        /// </summary>
        private bool _isActionModeTemprarilyClosed;
        /// <summary>
        /// Selection count at the last NotifySelectedEventsChanged call, used to detect when
        /// selection goes from none to some or back.
        /// </summary>
        private int _currentSelectedCount;
        /// <summary>
        /// True when no patient id was passed in, so in review mode the list follows whichever
        /// patient the bed subscriber reports.
        /// </summary>
        private bool _doNotificationAndMobilityMatch = false;
        private bool _isInitialPatientUpdate = false;

        // Observables
        private readonly BehaviorSubject<EventDetailsPopupArguments> _displayEventInfoSubject;
        /// <summary>
        /// Index of a removed row, taken after the earlier removals of the same batch.
        /// </summary>
        private readonly Subject<int> _removeIndexSubject;
        private readonly Subject<int> _insertIndexSubject;
        private readonly Subject<int> _changedIndexSubject;
        /// <summary>
        /// Old and new index of an updated row that was re-sorted.
        /// </summary>
        private readonly Subject<KeyValuePair<int, int>> _movedIndexSubject;
        /// <summary>
        /// Start index and row count to rebind; every use here covers the whole list, from 0 to the
        /// count.
        /// </summary>
        private readonly Subject<KeyValuePair<int, int>> _itemRangeChangedSubject;
        /// <summary>
        /// Tells the view to rebind the whole list; each emission also republishes the count.
        /// </summary>
        private readonly Subject<bool> _dataChangedSubject;
        /// <summary>
        /// Index of a newly inserted single event.
        /// </summary>
        private readonly Subject<int> _scrollToItemSubject;
        /// <summary>
        /// Starts at 0, so subscribers get the current count at once; IsNoDataReasonVisible skips
        /// that first value.
        /// </summary>
        private readonly BehaviorSubject<int> _eventCountSubject;
        public IObservable<int> EventCountObservable => _eventCountSubject;

        // Bindable Properties
        public IObservable<EventDetailsPopupArguments> DisplayEventInfo => _displayEventInfoSubject;
        public IObservable<int> EventInserted => _insertIndexSubject;
        public IObservable<int> EventRemoved => _removeIndexSubject;
        public IObservable<int> EventChanged => _changedIndexSubject;
        public IObservable<KeyValuePair<int, int>> EventMoved => _movedIndexSubject;
        public IObservable<KeyValuePair<int, int>> EventsRangeChanged => _itemRangeChangedSubject;
        public IObservable<bool> EventsDataSetChanged => _dataChangedSubject;
        public IObservable<int> ScrollToNewItem => _scrollToItemSubject;
        public string ScreenTitle { get; }
        public EventDisplayModes EventDisplayMode { get; private set; }
        public bool HasOptionsMenu { get; private set; }
        public List<EventSortType> SortOptions { get; private set; }
        /// <summary>
        /// Must be set before a row is clicked in PlessieReview mode, because OnEventClicked
        /// invokes it without a null check.
        /// </summary>
        public Action<EventInfo> EventSelectedAction { get; set; }

        [Reactive]
        public bool IsLoadingIndicatorVisible { get; private set; }

        [Reactive]
        public EventSortType EventSortOrder { get; private set; }

        [Reactive]
        public string ErrorPermissionMessage { get; set; }

        [Reactive]
        public bool IsActionBarVisible { get; private set; }

        [Reactive]
        public string ActionBarTitle { get; private set; }

        [Reactive]
        public bool IsPermissionError { get; private set; }

        [Reactive]
        public EventFilters AppliedFilters { get; set; }

        [ObservableAsProperty]
        public bool IsNoDataReasonVisible { get; }

        [ObservableAsProperty]
        public bool AreEventSelectable { get; }

        [ObservableAsProperty]
        public string NoDataReasonString { get; }

        // Commands
        public ReactiveCommand<Unit, Unit> ShowSortFilterOptionsCommand { get; }

        /// <summary>
        /// Wires the shared services and a new EventLoopScheduler per instance, so each list gets
        /// its own background thread for queued reloads.
        /// </summary>
        public EventsViewModel(EventsListViewArguments arguments) : this(arguments,
            RxApp.MainThreadScheduler,
            new EventLoopScheduler(),
            CareTouchCommunicationService.Instance,
            MobilityConnectionService.Instance.GetBedSubscriber(arguments.BedInfo),
            CareTouchProvider.Instance,
            LocalizationMgr.Instance)
        {
        }

        /// <summary>
        /// Overload that takes each dependency, letting schedulers and services be passed in
        /// directly.
        /// </summary>
        public EventsViewModel(EventsListViewArguments arguments, IScheduler mainScheduler, IScheduler orderedTaskScheduler,
            CareTouchCommunicationService commService, ISingleBedSubscriberHandle subscriberHandle, CareTouchProvider provider,
            LocalizationMgr localize)
        {
            _viewSettings = arguments;
            _mainScheduler = mainScheduler;
            _orderedTaskScheduler = orderedTaskScheduler;
            _commService = commService;
            // The handle is disposed with the view model, while Subscribe and Unsubscribe follow
            // the view's visibility.
            _subscriberHandle = subscriberHandle.DisposeWith(Disposables);
            _bedSubscriber = subscriberHandle.BedSubscriber;
            _provider = provider;
            _localize = localize;
            // Resolved here once; see _isMilitaryTime.
            _isMilitaryTime = ComponentResolver.ResolveInterface<ILocalize>().IsMilitaryTime();

            _events = new OrderedDictionary<Guid, EventInfo>();
            _selectedEvents = new GuidHashSet();
            _backgroundTasks = new CompositeDisposable().DisposeWith(Disposables);
            _displayEventInfoSubject = new BehaviorSubject<EventDetailsPopupArguments>(null);
            _removeIndexSubject = new Subject<int>();
            _insertIndexSubject = new Subject<int>();
            _changedIndexSubject = new Subject<int>();
            _movedIndexSubject = new Subject<KeyValuePair<int, int>>();
            _itemRangeChangedSubject = new Subject<KeyValuePair<int, int>>();
            _dataChangedSubject = new Subject<bool>();
            _scrollToItemSubject = new Subject<int>();
            _eventCountSubject = new BehaviorSubject<int>(0);

            EventDisplayMode = arguments.DisplayMode;
            NotificationPatientId = arguments.PatientId;
            // Empty patient so the first bed update always counts as a change.
            MobilityPatient = new MobilePatientInfo();
            // The first patient update only records the bed's patient.
            _isInitialPatientUpdate = true;
            // Without a patient of its own the list follows the bed's patient.
            _doNotificationAndMobilityMatch = string.IsNullOrEmpty(arguments.PatientId);

            // Only the All and Unread screens sort as the user chose, and keep the choice.
            SortOptions = new List<EventSortType>();
            // Screens other than All and Unread keep this default, because their SortOptions stay
            // empty and the check below resets any other order.
            var sortOrder = EventSortType.TimeDescending;
            switch (arguments.DisplayMode)
            {
                case EventDisplayModes.AllEvents:
                    ScreenTitle = AppResx.EventsScreenTitleHistory;
                    sortOrder = _provider.GetHistorySortOrder();
                    break;
                case EventDisplayModes.UnreadEvents:
                    ScreenTitle = AppResx.EventsScreenTitleCurrent;
                    sortOrder = _provider.GetCurrentScreenSortOrder();
                    break;
                case EventDisplayModes.HistoricalLabResults:
                    ScreenTitle = AppResx.EventsScreenTitleLabs;
                    break;
                case EventDisplayModes.PlessieReview:
                    ScreenTitle = AppResx.ConversationSelectToAttachEvent;
                    break;
                default:
                    ScreenTitle = string.Empty;
                    break;
            }

            // Only these two screens offer a sort menu; an empty SortOptions list turns
            // HasOptionsMenu off.
            if (arguments.DisplayMode.IsOneOf(EventDisplayModes.AllEvents, EventDisplayModes.UnreadEvents))
            {
                SortOptions.AddRange(new[] { EventSortType.TimeDescending, EventSortType.TimeAscending, EventSortType.Severity,
                    EventSortType.Unread, EventSortType.Priority, EventSortType.UnreadPriority });
            }

            HasOptionsMenu = SortOptions.Count > 0;
            // A stored order that is not offered falls back to newest first. For example, a
            // LabResults screen has no options, so any order becomes TimeDescending.
            if (!SortOptions.Contains(sortOrder))
            {
                sortOrder = EventSortType.TimeDescending;
            }

            _comparer = new EventInfoComparer(sortOrder);
            EventSortOrder = sortOrder;

            ShowSortFilterOptionsCommand = ReactiveCommand.Create(OnSortFilterButtonClicked);

            // From the Plessie interface version on, the events of a bed's patient come from the server.
            _commService.WhenAnyValue(x => x.ServerVersion)
                .Select(version => arguments.DisplayMode == EventDisplayModes.ExactLocation && version >= CareTouchInterfaceInfo.PlessieInterfaceVersion)
                .ToPropertyEx(this, x => x.IsPlessieEventReview)
                .DisposeWith(Disposables);

            // Selection is off in both review modes: the bed screen's server-provided review and
            // the PlessieReview picker.
            this.WhenAnyValue(x => x.IsPlessieEventReview)
                .Select(isReview => !isReview && arguments.DisplayMode != EventDisplayModes.PlessieReview)
                .ToPropertyEx(this, x => x.AreEventSelectable)
                .DisposeWith(Disposables);

            // Every change of the list publishes the new count.
            Observable.Merge(_insertIndexSubject, _removeIndexSubject, _dataChangedSubject.Select(_ => 0))
                .Select(_ => _events.Count)
                .Subscribe(_eventCountSubject)
                .DisposeWith(Disposables);

            // The reason shows once the first list has been set.
            this.WhenAnyValue(x => x.IsLoadingIndicatorVisible, x => x.IsPermissionError)
                .CombineLatest(_eventCountSubject.Skip(1), (x, count) => x.Item2 || (!x.Item1 && count == 0))
                .ToPropertyEx(this, x => x.IsNoDataReasonVisible)
                .DisposeWith(Disposables);

            // The permission text wins over the empty-list text whenever IsPermissionError is set.
            this.WhenAnyValue(x => x.IsPermissionError)
                .Select(isPermissionError => isPermissionError ? AppResx.ErrorsUserHasNoPermission : AppResx.ApplicationEmptyList)
                .ToPropertyEx(this, x => x.NoDataReasonString)
                .DisposeWith(Disposables);

            // A new filter asks the server again for the patient's events.
            this.WhenAnyValue(x => x.AppliedFilters)
                .Skip(1)
                .Subscribe(_ => QueueEventsUpdate())
                .DisposeWith(Disposables);

            // Bed subscriber updates arrive on another thread; ObserveOn moves them to the main
            // scheduler before patient state is changed.
            this.WhenAnyValue(x => x._bedSubscriber.LastPatientUpdate)
                .Where(update => update != null)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnPatientUpdateReceived)
                .DisposeWith(Disposables);

            // The event is opened once a count change finds it in the list; see
            // TryDisplayManagedEvent.
            if (arguments.EventToDisplay != Guid.Empty)
            {
                TryDisplayManagedEvent(arguments.EventToDisplay);
            }
        }

        /// <summary>
        /// Order matters: the retained popup is re-emitted first, then handlers are attached before
        /// the bed info request and the full reload are sent, so their responses are not missed.
        /// </summary>
        public override void OnViewVisible()
        {
            if (_retainedPopupWindow != null)
            {
                _displayEventInfoSubject.OnNext(_retainedPopupWindow);
                _retainedPopupWindow = null;
            }

            RestoreActionMode();
            // These subscriptions go into HiddenStateDisposables and last only while the view is
            // visible.
            _commService.PatientEventsResponseReceived.Subscribe(OnPatientsEventsReceived).DisposeWith(HiddenStateDisposables);
            _commService.AuthenticationResponseReceived.Subscribe(OnAuthenticationResponseReceived).DisposeWith(HiddenStateDisposables);
            // Bed info is requested only on the bed screen from server version PIC_4_1 on; its
            // response can change the patient whose events are shown.
            if (EventDisplayMode == EventDisplayModes.ExactLocation && _commService.ServerVersion >= CareTouchInterfaceInfo.PIC_4_1)
            {
                _commService.BedInfoResponseReceived.Subscribe(OnBedInfoResponseReceived).DisposeWith(HiddenStateDisposables);
                SendBedInfoRequest();
            }

            _subscriberHandle.Subscribe();
            _provider.DatabaseDataChanged += OnDbDataChanged;
            QueueEventsUpdate();
        }

        /// <summary>
        /// The open popup is kept and closed, the action bar is hidden without losing selection,
        /// and pending reloads are cancelled so nothing runs for a hidden list.
        /// </summary>
        public override void OnViewHidden()
        {
            _retainedPopupWindow = _displayEventInfoSubject.Value;
            _displayEventInfoSubject.OnNext(null);
            TemporarilyCloseActionMode();

            _subscriberHandle.Unsubscribe();
            _provider.DatabaseDataChanged -= OnDbDataChanged;
            _backgroundTasks.Clear();
        }

        /// <summary>
        /// Decides whether one event belongs in this screen's list; deleted events never do. Used
        /// only for per-event updates, since full reloads take the provider's list as is.
        /// </summary>
        private bool IsEventManaged(EventInfo eventInfo)
        {
            if (eventInfo.IsDeleted)
            {
                return false;
            }

            switch (_viewSettings.DisplayMode)
            {
                case EventDisplayModes.AllEvents:
                case EventDisplayModes.PlessieReview:
                    return eventInfo.Kind != EventKinds.LabResults && eventInfo.Kind != EventKinds.MissingData;
                case EventDisplayModes.UnreadEvents:
                    return eventInfo.IsCurrentEvent && eventInfo.Kind != EventKinds.LabResults && eventInfo.Kind != EventKinds.MissingData;
                case EventDisplayModes.ExactLocation:
                    // An event matches the bed when its location, zone and institution all match;
                    // missing-data events never do. A missing-data result is also kept when an
                    // event with its id is already in the list.
                    return (eventInfo.Location.IsEqual(_viewSettings.BedInfo.BedLabel) && 
                        eventInfo.Zone.IsEqual(_viewSettings.BedInfo.UnitLabel) && 
                        eventInfo.Institution.IsEqual(_viewSettings.BedInfo.InstitutionName) &&
                        eventInfo.Kind != EventKinds.MissingData) || (eventInfo.Kind == EventKinds.MissingDataResult && _events.TryGetValue(eventInfo.EventId, out _));
                case EventDisplayModes.HistoricalLabResults:
                    return eventInfo.Kind == EventKinds.LabResults;
            }

            return false;
        }

        /// <summary>
        /// Runs on the ordered background scheduler. With no ids it reloads the whole list; with
        /// ids it fetches each event and sorts it into the list or removes it. All changes to the
        /// list happen later on the main scheduler.
        /// </summary>
        private void UpdateEvents(GuidList eventIds = null)
        {
            var updatedEvents = new EventInfoList();
            var eventIdsToRemove = new GuidList();
            if (eventIds == null)
            {
                switch (_viewSettings.DisplayMode)
                {
                    case EventDisplayModes.AllEvents:
                    case EventDisplayModes.PlessieReview:
                    {
                        updatedEvents = _provider.GetHistoryEvents(_comparer.SortOrder);
                        break;
                    }
                    case EventDisplayModes.UnreadEvents:
                    {
                        // Current events are asked for by read state only when the order is
                        // LastUpdatedLatest; any other order passes false.
                        var sortCurrentByIsRead = _comparer.SortOrder == EventSortType.LastUpdatedLatest;
                        updatedEvents = _provider.GetCurrentEvents(sortCurrentByIsRead);
                        break;
                    }
                    case EventDisplayModes.ExactLocation:
                    {
                        // In review mode the full list comes from the server;
                        // OnPatientsEventsReceived applies it, so nothing is scheduled here.
                        if (IsPlessieEventReview)
                        {
                            SendPatientEventsRequest();
                            return;
                        }
                        
                        // Location events come from the provider with EventSortType.Unknown and
                        // are Set in the order the provider returns.
                        updatedEvents = _provider.GetEventsForLocation(_viewSettings.BedInfo.BedLabel, 
                            _viewSettings.BedInfo.InstitutionName, 
                            EventSortType.Unknown);
                        break;
                    }
                    case EventDisplayModes.HistoricalLabResults:
                    {
                        updatedEvents = _provider.GetLabResultEvents();
                        break;
                    }
                }
            }
            else
            {
                foreach (var eventId in eventIds)
                {
                    var eventToAdd = _provider.GetEvent(eventId);
                    // An event that is missing or no longer belongs is removed from the list. In
                    // review mode the list is the server's, so local changes never remove rows
                    // from it.
                    if (eventToAdd == null || !IsEventManaged(eventToAdd))
                    {
                        // Ignore Plessie event review
                        if (!IsPlessieEventReview)
                        {
                            eventIdsToRemove.Add(eventId);
                        }

                        continue;
                    }

                    updatedEvents.Add(eventToAdd);
                }
            }

            // The results are applied on the main scheduler; if the view was hidden before this
            // runs, the results are dropped.
            _mainScheduler.Schedule(() =>
            {
                if (!IsViewVisible)
                {
                    return;
                }

                IsLoadingIndicatorVisible = false;
                if (eventIds == null)
                {
                    // A full reload replaces the list and its notifications in one step; a partial
                    // one merges updates before removing dropped ids.
                    Set(updatedEvents);
                }
                else
                {
                    AddOrUpdate(updatedEvents);
                    Remove(eventIdsToRemove);
                }

                // Showing the lab or unread list clears the matching local notifications.
                if (_viewSettings.DisplayMode == EventDisplayModes.HistoricalLabResults)
                {
                    _commService.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.LabResult);
                }
                else if (_viewSettings.DisplayMode == EventDisplayModes.UnreadEvents)
                {
                    _commService.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.ClinicalEvent);
                }
            });
        }

        /// <summary>
        /// Removes any old copy, finds the sorted position by binary search and inserts there.
        /// BinarySearch on a missing item returns the complement of the insertion point, so ~ gives
        /// the index: with rows A, C and new B between them, it returns ~1 (-2) and ~(-2) is 1.
        /// </summary>
        private void AddOrUpdate(EventInfo updatedEvent)
        {
            var index = _events.FindIndexOf(updatedEvent.EventId);
            if (index != -1)
            {
                _events.RemoveAt(index);
            }

            var insertIndex = _events.Values.ToList().BinarySearch(updatedEvent, _comparer);
            _events.Insert(~insertIndex, updatedEvent.EventId, updatedEvent);
            // An existing event is reported as moved from its old index to its new one and then
            // changed; a new event is reported as inserted and scrolled to.
            if (index != -1)
            {
                _movedIndexSubject.OnNext(new KeyValuePair<int, int>(index, ~insertIndex));
                _changedIndexSubject.OnNext(~insertIndex);
            }
            else
            {
                _insertIndexSubject.OnNext(~insertIndex);
                _scrollToItemSubject.OnNext(~insertIndex);
            }
        }

        /// <summary>
        /// Handles a batch of updates. No updates does nothing, one goes through the per-row path
        /// with its exact notifications, and more than one rebuilds the order in a list and sends
        /// one whole-list notification.
        /// </summary>
        private void AddOrUpdate(EventInfoList updatedEvents)
        {
            if (updatedEvents.Count == 0)
            {
                return;
            }
            
            if (updatedEvents.Count == 1)
            {
                AddOrUpdate(updatedEvents[0]);
                return;
            }

            foreach (var updatedEvent in updatedEvents)
            {
                // Old copies are taken out first so the binary searches below cannot land on stale
                // entries.
                _events.Remove(updatedEvent.EventId);
            }

            var tempList = _events.Values.ToList();
            foreach (var updatedEvent in updatedEvents)
            {
                var insertIndex = tempList.BinarySearch(updatedEvent, _comparer);
                tempList.Insert(~insertIndex, updatedEvent);
            }

            // Assigning by key moves each key to the end, so after this pass the dictionary holds
            // the list's order. The list consumer is told to rebind everything rather than receive
            // per-row notifications.
            foreach (var eventInfo in tempList)
            {
                _events[eventInfo.EventId] = eventInfo;
            }

            _dataChangedSubject.OnNext(true);
        }

        /// <summary>
        /// Removes each id from the list and from the selection, announcing each row's index at the
        /// moment it was removed; ids not in the list only leave the selection.
        /// </summary>
        private void Remove(GuidList eventIds)
        {
            foreach (var eventId in eventIds)
            {
                var index = _events.FindIndexOf(eventId);
                if (index != -1)
                {
                    _events.RemoveAt(index);
                    _removeIndexSubject.OnNext(index);
                }
                
                _selectedEvents.Remove(eventId);
            }

            // Called once after the whole batch so the action bar and checkboxes update a single
            // time.
            NotifySelectedEventsChanged();
        }

        /// <summary>
        /// Replaces the list with events in the order given; callers sort them first where needed.
        /// </summary>
        private void Set(EventInfoList events)
        {
            // The old entries not in the new list are gathered only when something is selected;
            // with no selection the pass is skipped.
            var removedSelection = _selectedEvents.Count != 0 ? _events.Values.Except(events) : new EventInfoList();
            // Clear(false) keeps the selection set; the ids gathered above are then dropped from
            // it.
            Clear(false);
            foreach (var eventInfo in events)
            {
                _events.Add(eventInfo.EventId, eventInfo);
            }

            foreach (var removedEvent in removedSelection)
            {
                _selectedEvents.Remove(removedEvent.EventId);
            }

            NotifySelectedEventsChanged();
            _dataChangedSubject.OnNext(true);
        }

        /// <summary>
        /// Keeps the action bar in step with the selection: hidden when nothing is selected or
        /// action mode is temporarily closed, otherwise shown with a count title.
        /// </summary>
        private void NotifySelectedEventsChanged()
        {
            if (_selectedEvents.Count == 0 || _isActionModeTemprarilyClosed)
            {
                if (IsActionBarVisible)
                {
                    IsActionBarVisible = false;
                    ActionBarTitle = string.Empty;
                }
            }
            else if (!IsActionBarVisible)
            {
                IsActionBarVisible = true;
            }

            if (IsActionBarVisible)
            {
                // Two or more selected rows use the plural title, so 3 selected gives the plural
                // text formatted with 3.
                if (_selectedEvents.Count > 1)
                {
                    ActionBarTitle = AppResx.ListViewSelectedItemCountTitlePlural.Format(_selectedEvents.Count);
                }
                else
                {
                    ActionBarTitle = AppResx.ListViewSelectedItemCountTitle.Format(_selectedEvents.Count);
                }
            }

            // Row checkboxes depend on whether anything is selected, so every row is rebound when
            // the count goes from 0 to some or from some to 0. A change from 2 to 3 only updates
            // the stored count.
            if (_currentSelectedCount != _selectedEvents.Count)
            {
                if (_currentSelectedCount == 0 || _selectedEvents.Count == 0)
                {
                    _itemRangeChangedSubject.OnNext(new KeyValuePair<int, int>(0, _events.Count));
                }

                _currentSelectedCount = _selectedEvents.Count;
            }
        }

        /// <summary>
        /// Opens the sort and filter popup with the current filter, mode, options and order; the
        /// popup's choices come back through AppliedFilters and SetSortOrder.
        /// </summary>
        private void OnSortFilterButtonClicked()
        {
            var filterArgs = new SortFilterPopupArguments
            {
                CurrentFilters = AppliedFilters,
                EventDisplayMode = EventDisplayMode,
                SortOptions = SortOptions,
                CurrentSort = EventSortOrder
            };

            NavigationMgr.DisplaySortFilterPopup(filterArgs, this);
        }

        /// <summary>
        /// Does nothing outside review mode. With no patient id it sets an empty list so the screen
        /// leaves its initial waiting state; otherwise it shows the loading indicator and sends a
        /// request under a new id.
        /// </summary>
        private void SendPatientEventsRequest()
        {
            if (IsPlessieEventReview)
            {
                if (string.IsNullOrEmpty(NotificationPatientId))
                {
                    // Set to empty if unknown.  This is to get past the initial wait for real data when first entering
                    _mainScheduler.Schedule(() =>
                    {
                        Set(new EventInfoList());
                    });
                    
                    return;
                }
                
                // Set loading indicator for performance reasons
                _mainScheduler.Schedule(() =>
                {
                    IsLoadingIndicatorVisible = true;
                });

                // A fresh id per request makes any response to an earlier request be ignored.
                _requestId = Guid.NewGuid().ToString();
                var patientEvents = new PatientEventsRequest
                {
                    RequestId = _requestId,
                    PatientId = NotificationPatientId,
                    EventFilters = AppliedFilters
                };
                _commService.SendMessage(patientEvents);
            }
        }

        private void SendBedInfoRequest()
        {
            _commService.SendBedInfoRequest(_viewSettings.BedInfo.InstitutionName, _viewSettings.BedInfo.UnitLabel, _viewSettings.BedInfo.BedLabel);
        }

        /// <summary>
        /// Missing-data results get their own row layout; every other kind uses the default.
        /// </summary>
        private EventListItemType GetEventListItemType(EventInfo eventInfo)
        {
            if (eventInfo.Kind == EventKinds.MissingDataResult)
            {
                return EventListItemType.MissingDataEventViewType;
            }

            return EventListItemType.EventViewType;
        }

        /// <summary>
        /// Applies the server's events for the latest request in review mode. The response is
        /// sorted with the shared comparer before Set, because Set keeps the given order.
        /// </summary>
        private void OnPatientsEventsReceived(PatientEventsResponse response)
        {
            if (!_requestId.IsEqual(response.RequestId) || !IsPlessieEventReview)
            {
                return;
            }

            IsLoadingIndicatorVisible = false;
            // An unauthorized result turns on the permission message, which also makes the no-data
            // reason visible.
            IsPermissionError = response.ResultCode == (EventResults)PatientEventsResponseResult.ResultUnauthorized;
            var events = response.Events;
            events.Sort(_comparer);
            Set(events);
        }

        // Plessie Event Review
        private void OnPatientUpdateReceived(MobilePatientUpdateResponse response)
        {
            // The initial-update flag is cleared before the same-patient check, so only the first
            // update is skipped even when it repeats the starting patient.
            var patient = response.Patient.Info;
            var wasInitialPatientUpdate = _isInitialPatientUpdate;
            _isInitialPatientUpdate = false;
            if (MobilityPatient.Id.IsEqual(patient.Id))
            {
                return;
            }

            MobilityPatient = patient;
            // A changed patient is recorded in every mode but acted on only in review mode and not
            // on the first update.
            if (wasInitialPatientUpdate || !IsPlessieEventReview)
            {
                return;
            }

            // When following the bed, a different patient becomes the requested patient and a new
            // request is sent. Otherwise, on newer servers, a bed info request lets
            // OnBedInfoResponseReceived decide whether the patient changed.
            if (_doNotificationAndMobilityMatch)
            {
                if (!MobilityPatient.IsSamePatient(NotificationPatientId))
                {
                    NotificationPatientId = MobilityPatient.Id;
                    SendPatientEventsRequest();
                }
            }
            // Get the patient for the mobility bed
            else if (_commService.ServerVersion >= CareTouchInterfaceInfo.PIC_4_1)
            {
                SendBedInfoRequest();
            }
        }

        /// <summary>
        /// Only changes to the events table matter. Changes listing ids are always queued as
        /// partial updates, while changes without ids reload everything except in review mode,
        /// where the server supplies the list.
        /// </summary>
        private void OnDbDataChanged(object sender, DatabaseDataChangedArgs args)
        {
            if (args.UpdatedTables.HasFlag(DatabaseTables.Events))
            {
                // We want a general update in Plessie Event Review... not a specific event
                if (args.AffectedItems != null || !IsPlessieEventReview)
                {
                    QueueEventsUpdate(args.AffectedItems);
                }
            }
        }

        /// <summary>
        /// After a successful authentication in review mode, the patient is looked up through bed
        /// info on newer servers, or the events are requested directly for the known patient.
        /// </summary>
        private void OnAuthenticationResponseReceived(EventAuthenticationResponse authResponse)
        {
            if (authResponse.Result.Result != EventResults.Success || !IsPlessieEventReview)
            {
                return;
            }

            if (_commService.ServerVersion >= CareTouchInterfaceInfo.PIC_4_1)
            {
                SendBedInfoRequest();
            }
            else
            {
                SendPatientEventsRequest();
            }
        }

        /// <summary>
        /// Uses only the first institution and the first location of its first zone. Each must
        /// match this bed by name or by an alias, the aliases compared ignoring case, before the
        /// patient is taken.
        /// </summary>
        private void OnBedInfoResponseReceived(BedInfoResponse bedInfoResponse)
        {
            if (bedInfoResponse.Result.Result != EventResults.Success)
            {
                return;
            }

            var institution = bedInfoResponse.Institutions.FirstOrDefault();
            var institutionName = _viewSettings.BedInfo.InstitutionName;
            if (institution == null || (!institution.Name.IsEqual(institutionName) && !institution.Aliases.Contains(institutionName, StringComparer.OrdinalIgnoreCase)))
            {
                return;
            }

            var location = institution.Zones.FirstOrDefault()?.Locations.FirstOrDefault();
            var label = _viewSettings.BedInfo.BedLabel;
            if (location == null || (!location.Label.IsEqual(label) && !location.AliasNames.Contains(label, StringComparer.OrdinalIgnoreCase)))
            {
                return;
            }

            // The same patient changes nothing; a new one replaces the requested id and reloads,
            // which in review mode sends a new server request.
            if (location.Patient.PatientId.IsEqual(NotificationPatientId))
            {
                return;
            }

            NotificationPatientId = location.Patient.PatientId;
            // Called directly rather than queued. In review mode this only sends the request; in
            // other modes it reads the provider on this thread before scheduling the update.
            UpdateEvents();
        }

        /// <summary>
        /// Ids not in the list are ignored. The PlessieReview picker closes its view and hands the
        /// event back; other modes open the details popup as a user selection.
        /// </summary>
        public void OnEventClicked(Guid eventId)
        {
            if (!_events.TryGetValue(eventId, out var eventInfo))
            {
                return;
            }

            if (EventDisplayMode == EventDisplayModes.PlessieReview)
            {
                NavigationMgr.ExitCurrentView();
                EventSelectedAction.Invoke(eventInfo);
                return;
            }

            DisplayEvent(eventInfo, true);
        }

        /// <summary>
        /// Queues an update on the ordered scheduler. A full update (null) first cancels all
        /// pending ones because it replaces their work, while partial updates pile up and run in
        /// order.
        /// </summary>
        public void QueueEventsUpdate(GuidList events = null)
        {
            if (events == null)
            {
                _backgroundTasks.Clear();
            }

            _orderedTaskScheduler.Schedule(() =>
            {
                UpdateEvents(events);
            }).DisposeWith(_backgroundTasks);
        }

        /// <summary>
        /// Clears any retained popup so it does not come back over this event. The event opens for
        /// a user action, for high priority, or when exactly one unread event exists.
        /// </summary>
        public void TryDisplayEvent(Guid eventId, bool isUserAction)
        {
            _retainedPopupWindow = null;
            var eventToDisplay = _provider.GetEvent(eventId);
            if (eventToDisplay == null)
            {
                return;
            }

            if (isUserAction || eventToDisplay.Priority == (int)EventPriorities.High || _provider.GetCurrentUnreadEventsCount() == 1)
            {
                _mainScheduler.Schedule(() =>
                {
                    DisplayEvent(eventToDisplay, isUserAction);
                });
            }
        }

        /// <summary>
        /// Waits until the event appears in the list. The count subject replays its current value,
        /// so an event already listed opens at once; otherwise the first count change that finds it
        /// opens it, and the subscription ends after one hit.
        /// </summary>
        public void TryDisplayManagedEvent(Guid eventId)
        {
            _eventCountSubject.Select(count => !_events.TryGetValue(eventId, out var eventInfo) ? null : eventInfo)
                .Where(x => x != null)
                .Take(1)
                .Subscribe(count =>
                {
                    if (_events.TryGetValue(eventId, out var eventInfo))
                    {
                        DisplayEvent(eventInfo, true);
                    }
                }).DisposeWith(Disposables);
        }

        /// <summary>
        /// An open popup is replaced only by a user selection or a high-priority event; otherwise
        /// the new event is not shown. Showing an event clears its local notification.
        /// </summary>
        public void DisplayEvent(EventInfo eventInfo, bool isUserSelected)
        {
            if (_displayEventInfoSubject.Value != null)
            {
                if (isUserSelected || eventInfo.Priority == (int)EventPriorities.High)
                {
                    _displayEventInfoSubject.OnNext(null);
                }
            }

            if (_displayEventInfoSubject.Value == null)
            {
                var eventPopupArgs = new EventDetailsPopupArguments
                {
                    EventToDisplay = eventInfo,
                    IsUserSelected = isUserSelected,
                    IsLaunchedFromCurrent = _viewSettings.DisplayMode == EventDisplayModes.UnreadEvents,
                    DisplayLiveViewAction = _viewSettings.DisplayMode != EventDisplayModes.ExactLocation
                };

                _commService.NotificationMgr.ClearLocalNotification(LocalNotificationTypes.ClinicalEvent, eventInfo.EventId);
                _displayEventInfoSubject.OnNext(eventPopupArgs);
            }
        }

        /// <summary>
        /// Empties the list and notifies the view; passing false keeps the selection and the action
        /// bar as they are.
        /// </summary>
        public void Clear(bool clearSelected = true)
        {
            _events.Clear();
            if (clearSelected)
            {
                _selectedEvents.Clear();
                NotifySelectedEventsChanged();
            }
            
            _dataChangedSubject.OnNext(true);
        }

        /// <summary>
        /// Unread screens mark the selected events as no longer current, while other screens mark
        /// them deleted. The list is not changed here; it changes only when an update reaches
        /// UpdateEvents.
        /// </summary>
        public void DeleteSelected()
        {
            var eventIds = new GuidList();
            eventIds.AddRange(_selectedEvents);

            if (EventDisplayMode == EventDisplayModes.UnreadEvents)
            {
                _provider.SetHistoric(eventIds, false);
            }
            else
            {
                _provider.SetDeleted(eventIds);
            }            
        }

        /// <summary>
        /// Adds every listed id to the selection. A whole-list rebind is sent when the count grows,
        /// and NotifySelectedEventsChanged may send another when selection started from none.
        /// </summary>
        public void SelectAll()
        {
            _selectedEvents.UnionWith(_events.Keys);
            if (_currentSelectedCount != _selectedEvents.Count)
            {
                _itemRangeChangedSubject.OnNext(new KeyValuePair<int, int>(0, _events.Count));
            }
            
            NotifySelectedEventsChanged();
        }

        /// <summary>
        /// Toggles one row's selection: Remove returning false means it was not selected, so it is
        /// added. Both review modes and ids not in the list are ignored.
        /// </summary>
        public void SetSelected(Guid eventId)
        {
            if (IsPlessieEventReview || 
                _viewSettings.DisplayMode == EventDisplayModes.PlessieReview)
            {
                return;
            }

            var index = _events.FindIndexOf(eventId);
            if (index == -1)
            {
                return;
            }

            if (!_selectedEvents.Remove(eventId))
            {
                _selectedEvents.Add(eventId);
            }

            NotifySelectedEventsChanged();
            _changedIndexSubject.OnNext(index);
        }

        /// <summary>
        /// Ignored while action mode is temporarily closed, so the selection survives hiding the
        /// view.
        /// </summary>
        public void ClearSelected()
        {
            if (_isActionModeTemprarilyClosed)
            {
                return;
            }

            _selectedEvents.Clear();
            NotifySelectedEventsChanged();
        }

        /// <summary>
        /// Builds the row for one position; a position past the end yields an empty item.
        /// </summary>
        public EventItemViewModel GetEventViewModelAt(int position)
        {
            var info = GetEventAt(position);
            var itemViewModel = new EventItemViewModel();
            if (info == null)
            {
                return itemViewModel;
            }

            itemViewModel.ViewType = GetEventListItemType(info);
            itemViewModel.EventId = info.EventId;
            // Checkboxes show on every row as soon as anything is selected.
            itemViewModel.IsCheckBoxVisible = _selectedEvents.Count > 0;
            itemViewModel.MainTextString = EventDataFormatter.GetEventHeaderString(info);

            if (string.IsNullOrEmpty(info.PatientDisplayName))
            {
                itemViewModel.LocationString = info.GetDisplayBedLabel();
            }
            else
            {
                // With a patient name, the bed label becomes a prefix such as "4B:" for a label
                // "4B", and is left out for lab results or when empty. Without a name the plain
                // label is used.
                itemViewModel.LocationString = info.Kind == EventKinds.LabResults || string.IsNullOrEmpty(info.GetDisplayBedLabel()) ?
                    string.Empty : "{0}:".Format(info.GetDisplayBedLabel());
            }

            itemViewModel.PatientString = info.PatientDisplayName;
            itemViewModel.DateTimeString = EventMessageHelper.GetFormattedTimeString(info, _localize.GetCultureInfo(), _isMilitaryTime);
            itemViewModel.IsChecked = _selectedEvents.Contains(info.EventId);
            itemViewModel.IsRead = info.IsRead;
            itemViewModel.Severity = info.Severity;
            itemViewModel.DisplayLocalNotificationIcon = EventDisplayMode == EventDisplayModes.ExactLocation &&
                                                         !info.IsReviewOnly &&
                                                         _commService.ServerVersion >= 7.0;
            itemViewModel.IsBedLabelHidden = IsPlessieEventReview && _doNotificationAndMobilityMatch;
            itemViewModel.EventKind = info.Kind;

            // Read and unread events each get their own pair of color strings.
            if (info.IsRead)
            {
                itemViewModel.LocationStringColor = "#aa9109";
                itemViewModel.DefaultTextColor = "#b4b4b4";
            }
            else
            {
                itemViewModel.LocationStringColor = "#e5c100";
                itemViewModel.DefaultTextColor = "#ffffff";
            }

            return itemViewModel;
        }

        /// <summary>
        /// Positions at or past the count give null.
        /// </summary>
        public EventInfo GetEventAt(int position)
        {
            return position < _events.Count ? _events[position].Value : null;
        }

        public EventListItemType GetEventListItemTypeAt(int position)
        {
            return position < _events.Count ? GetEventListItemType(_events[position].Value) : EventListItemType.Unknown;
        }

        /// <summary>
        /// Maps a sort menu index to its option; an index past the end gives Unknown.
        /// </summary>
        public EventSortType GetSortOrderAt(int index)
        {
            return index < SortOptions.Count ? SortOptions[index] : EventSortType.Unknown;
        }

        /// <summary>
        /// Stores the choice for the All and Unread screens, re-sorts the list in place and asks
        /// the view to rebind every row.
        /// </summary>
        public void SetSortOrder(EventSortType newSortOrder)
        {
            switch (_viewSettings.DisplayMode)
            {
                case EventDisplayModes.AllEvents:
                {
                    _provider.StoreHistorySortOrder(newSortOrder);
                    break;
                }
                case EventDisplayModes.UnreadEvents:
                {
                    _provider.StoreCurrentScreenSortOrder(newSortOrder);
                    break;
                }
            }

            _comparer.SortOrder = newSortOrder;
            var tempList = _events.Values.ToList();
            tempList.Sort(_comparer);
            // Re-assigning each key in sorted order makes the dictionary follow that order, as in
            // AddOrUpdate.
            foreach (var eventInfo in tempList)
            {
                _events[eventInfo.EventId] = eventInfo;
            }

            EventSortOrder = newSortOrder;
            _itemRangeChangedSubject.OnNext(new KeyValuePair<int, int>(0, _events.Count));
        }

        /// <summary>
        /// Hides the action bar without clearing the selection.
        /// </summary>
        public void TemporarilyCloseActionMode()
        {
            _isActionModeTemprarilyClosed = true;
            NotifySelectedEventsChanged();
        }

        /// <summary>
        /// Does nothing unless action mode was temporarily closed; otherwise the action bar comes
        /// back for a kept selection.
        /// </summary>
        public void RestoreActionMode()
        {
            if (!_isActionModeTemprarilyClosed)
            {
                return;
            }

            _isActionModeTemprarilyClosed = false;
            NotifySelectedEventsChanged();
        }

        /// <summary>
        /// Emitting null marks no popup as open, so DisplayEvent may show the next event.
        /// </summary>
        public void OnDetailsPopupDismissed()
        {
            _displayEventInfoSubject.OnNext(null);
        }
    }
}
