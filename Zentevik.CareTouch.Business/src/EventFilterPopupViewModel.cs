using DynamicData;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Linq;
using CareEvent.EventCommunication.Model;
using static CareEvent.EventCommunication.Model.EventFilters;
using Zentevik.CareTouch.Business.Resources.Resx;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// This is a ViewModel Implementation for EventFilterPopup View
    /// </summary>
    public class EventFilterPopupViewModel : BaseViewModel
    {
        #region Private members 
        
        /// <summary>
        /// will allow to execute actions on main thread.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Store Sort and Filter Arguments
        /// </summary>
        private readonly SortFilterPopupArguments _sortFilterSettings;
        /// <summary>
        /// Notify listener to dismiss the Launch popup screen.
        /// </summary>
        private readonly Subject<Unit> _dismissPopupSubject = new Subject<Unit>();
        /// <summary>
        /// This is sorting list which will be used to group the list of sorting items according to their type
        /// </summary>
        private readonly SourceList<EventSortItemViewModel> _sortSourceList;
        /// <summary>
        /// reference to the communication service instance.
        /// </summary>
        private readonly CareTouchCommunicationService _commService;
        #endregion

        #region Protected properties and Backing Fields 

        /// <summary>
        /// Backing Field for <see cref="SelectedSort"/> property.
        /// </summary>
        EventSortType _selectedSort = (EventSortType)(-1);
        #endregion

        #region Bindable Public Properties and Backing Fields 

        /// <summary>
        /// Exposes a boolean value to check filter table visibility inside pop up
        /// </summary>
        [ObservableAsProperty]
        public bool IsFilterTableVisible { get; }

        /// <summary>
        /// Exposes the type of the selected sort in the view
        /// </summary>
        [Reactive]
        public EventSortType SelectedSort
        {
            // The field starts at -1 rather than the enum default, so the first assignment from
            // args.CurrentSort counts as a change even when that sort is the default member.
            get => _selectedSort;
            set => this.RaiseAndSetIfChanged(ref _selectedSort, value);
        }

        #endregion

        #region Public Commands 

        /// <summary>
        /// Exposes CancelCommand to the view
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        
        /// <summary>
        /// Save Changes Command for EventSortFilter
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveChangesCommand { get; }

        /// <summary>
        /// Change Sort Command
        /// </summary>
        public ReactiveCommand<EventSortType, Unit> ChangeSortCommand { get; }
        #endregion

        #region Bindable Public properties

        /// <summary>
        /// Filter item collection returned to the view
        /// </summary>
        public ReadOnlyObservableCollection<EventFilterItemViewModel> FilterItemCollection { get; }

        /// <summary>
        /// Sort item collection returned to the view
        /// </summary>
        public IObservable<IChangeSet<EventSortItemViewModel>> SortItemCollection { get; }

        /// <summary>
        /// This will allow the view to perform the headless popup dismissal.
        /// </summary>
        public IObservable<Unit> DismissPopup => _dismissPopupSubject.ObserveOn(_mainScheduler);

        /// <summary>
        /// Sort By Text String
        /// </summary>
        public string SortByText => AppResx.SortBy;

        /// <summary>
        /// Filter By Text String
        /// </summary>
        public string FilterByText { get; }

        /// <summary>
        /// Cancel Text String
        /// </summary>
        public string CancelText => AppResx.ApplicationCancel;

        /// <summary>
        /// Save Text String
        /// </summary>
        public string SaveText => AppResx.ApplicationSave;

        /// <summary>
        /// Reference to the backing events view model.
        /// This is used in order to pass the resulting filters/sorts.
        /// </summary>
        public EventsViewModel EventsViewModel { get; set; }

        #endregion

        /// <summary>
        /// this is the ctor with an implicit main thread scheduler.
        /// </summary>
        /// <param name="args"></param>
        public EventFilterPopupViewModel(SortFilterPopupArguments args) : this(args, RxApp.MainThreadScheduler, CareTouchCommunicationService.Instance) { }

        /// <summary>
        /// Parameterized constructor with explicit scheduler.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="mainScheduler"></param>
        /// <param name="commService"></param>
        public EventFilterPopupViewModel(SortFilterPopupArguments args, IScheduler mainScheduler, CareTouchCommunicationService commService)
        {
            FilterItemCollection = new ReadOnlyObservableCollection<EventFilterItemViewModel>(
                new ObservableCollection<EventFilterItemViewModel>
                {
                    new EventFilterItemViewModel { FilterType = RedPhysio, Label = AppResx.RedPhysioFilter, SeverityImage = EventSeverities.Red },
                    new EventFilterItemViewModel { FilterType = RedInop, Label = AppResx.RedInopFilter, SeverityImage = EventSeverities.Red },
                    new EventFilterItemViewModel { FilterType = YellowPhysio, Label = AppResx.YellowPhysioFilter, SeverityImage = EventSeverities.Yellow },
                    new EventFilterItemViewModel { FilterType = YellowInop, Label = AppResx.YellowInopFilter, SeverityImage = EventSeverities.Yellow },
                    new EventFilterItemViewModel { FilterType = CyanMessage, Label = AppResx.CyanFilter, SeverityImage = EventSeverities.Cyan },
                    new EventFilterItemViewModel { FilterType = ClinicalNotification, Label = AppResx.ClinicalNotificationFilter, SeverityImage = EventSeverities.ClinicalNotification },
                    new EventFilterItemViewModel { FilterType = NurseCall, Label = AppResx.NurseCallFilter, SeverityImage = EventSeverities.NurseCall },
                    new EventFilterItemViewModel { FilterType = Unspecified, Label = AppResx.UnspecifiedFilter },
                });

            _sortFilterSettings = args;
            _mainScheduler = mainScheduler;
            _commService = commService;

            // This runs before the sort list is filled and before the check-state subscription,
            // and that subscription applies the check marks once it is set up.
            SelectedSort = args.CurrentSort;

            // The demo note is added to the label only; filtering itself is gated by
            // IsFilterTableVisible.
            FilterByText = _commService.IsDemoMode ? $"{AppResx.FilterBy} ({AppResx.NotWorkingInDemo})" : AppResx.FilterBy;

            CancelCommand = ReactiveCommand.Create(CancelImpl);

            SaveChangesCommand = ReactiveCommand.Create(SaveChangesImpl);

            ChangeSortCommand = ReactiveCommand.Create<EventSortType, Unit>(x =>
            {
                SelectedSort = x;
                return Unit.Default;
            });

            _sortSourceList = new SourceList<EventSortItemViewModel>();

            foreach (var type in args.SortOptions)
            {
                // Every sort item shares this view model's ChangeSortCommand, so tapping an item
                // updates SelectedSort here.
                _sortSourceList.Add(new EventSortItemViewModel { SortType = type,
                                                                 Label = EnumLocalizationHelper.GetLocalizedValue(type),
                                                                 ChangeSortCommand = ChangeSortCommand });
            }

            // Connect gives each subscriber the current items, then later changes.
            SortItemCollection = _sortSourceList.Connect();
            
            // Called after the filter items exist, since it looks each one up by FilterType.
            SetAppliedFilters(args.CurrentFilters);

            // Both inputs feed one visibility flag: display mode must be FullScreen and
            // ServerVersion at least 7.0, so 6.9 hides the table while 7.0 shows it. The
            // subscription is disposed with the view model.
            this.WhenAnyValue(x => x._sortFilterSettings.EventDisplayMode, 
                              x => x._commService.ServerVersion,
                             (displayMode, version) => displayMode == EventDisplayModes.FullScreen && version >= 7.0d)
                .ToPropertyEx(this, x => x.IsFilterTableVisible)
                .DisposeWith(Disposables);

            // Keeps exactly one sort item checked, the one whose SortType equals SelectedSort. It
            // fires at once with the current value, so the item for args.CurrentSort starts
            // checked.
            this.WhenAnyValue(x => x.SelectedSort)
                .Subscribe(sortType =>
                { 
                    // When SelectedSort matches no sort option, every item is unchecked.
                    _sortSourceList.Items.ForEach(x => x.IsChecked = x.SortType == sortType);
                }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Set Clicked Filters to the view
        /// </summary>
        /// <param name="filters">EventFilters</param>
        void SetAppliedFilters(EventFilters filters)
        {
            // None leaves every item unchecked as built, so the early return keeps that state
            // without running the lookups below.
            if (filters == EventFilters.None)
                return;

            // First throws if no item has the given FilterType, so every flag tested here must
            // keep a matching entry in FilterItemCollection.
            FilterItemCollection.First(x => x.FilterType == RedPhysio).IsChecked = filters.HasFlag(RedPhysio);
            FilterItemCollection.First(x => x.FilterType == RedInop).IsChecked = filters.HasFlag(RedInop);
            FilterItemCollection.First(x => x.FilterType == YellowPhysio).IsChecked = filters.HasFlag(YellowPhysio);
            FilterItemCollection.First(x => x.FilterType == YellowInop).IsChecked = filters.HasFlag(YellowInop);
            FilterItemCollection.First(x => x.FilterType == CyanMessage).IsChecked = filters.HasFlag(CyanMessage);
            FilterItemCollection.First(x => x.FilterType == ClinicalNotification).IsChecked = filters.HasFlag(ClinicalNotification);
            FilterItemCollection.First(x => x.FilterType == NurseCall).IsChecked = filters.HasFlag(NurseCall);
            // Each item is set from its own flag, so any flag absent from the saved value clears
            // that item.
            FilterItemCollection.First(x => x.FilterType == Unspecified).IsChecked = filters.HasFlag(Unspecified);
        }

        /// <summary>
        /// Cancel Command Implementation
        /// </summary>
        /// <returns>Unit</returns>
        Unit CancelImpl()
        {
            // Cancel only dismisses; sort and filter changes made in the popup are not passed to
            // EventsViewModel.
            _dismissPopupSubject.OnNext(Unit.Default);
            return Unit.Default;
        }

        /// <summary>
        /// Save the changes based on sort and filter, and dismiss the popup
        /// </summary>
        /// <returns>Unit</returns>
        Unit SaveChangesImpl()
        {
            // The filter table is shown only in full-screen mode on server 7.0 or later; otherwise
            // the applied filters on EventsViewModel are left as they were and only the sort is
            // saved.
            if (IsFilterTableVisible)
            {
                var filters = EventFilters.None;

                // Filters start from None and each checked item's flag is ORed in, so checking
                // RedPhysio and NurseCall saves RedPhysio | NurseCall, and checking nothing saves
                // None.
                FilterItemCollection.Where(x => x.IsChecked).Select(x => x.FilterType).ForEach(x => filters |= x);
                // EventsViewModel must be set before Save runs, because this line and the sort
                // call below use it without a null check.
                EventsViewModel.AppliedFilters = filters;
            }

            // The sort is applied on every save, whether or not the filter table is visible.
            EventsViewModel.SetSortOrder(SelectedSort);
            
            // Dismissal is pushed to DismissPopup, which delivers it on the main scheduler so the
            // view can close the popup.
            _dismissPopupSubject.OnNext(Unit.Default);
            return Unit.Default;
        }
    }
}
