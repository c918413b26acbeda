/*
 * An Android fragment that lists care events through an EventsViewModel built from JSON arguments.
 * OnCreate connects view-model observables to UI effects: opening and closing a details popup,
 * rebuilding the options menu, starting and finishing a support action mode, and scrolling to new
 * items. Those subscriptions are registered with the view model's disposables, which OnDestroy
 * ends by disposing the view model. OnCreateView inflates the layout, attaches the adapter and
 * layout manager, and binds empty-state and loading visibility until the view is destroyed. Menu
 * taps, drawer state changes and outside selection requests are passed on to the view model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using AlertDialog = Android.App.AlertDialog;
using Res = Zentevik.CareTouch.Business.Resources.Resx.AppResx;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Content.Res;
using AndroidX.Fragment.App;
using EventFilters = CareEvent.EventCommunication.Model.EventFilters;
using EventInfo = CareEvent.EventCommunication.Model.EventInfo;
using AndroidX.Core.Content;
using Zentevik.Platform.Android;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using AndroidX.AppCompat.App;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// EventsFragment displays all events currently relevant to provided AssocOrCon object.
    /// </summary>
    public class EventsFragment : CareTouchFragmentReactive<EventsViewModel>
    {
        private EventInfoListAdapter _eventListAdapter;
        private EventsListActionCallback _actionCallback;
        private LinearLayoutManager _layoutManager;
        private AndroidX.AppCompat.View.ActionMode _actionMode;
        /// <summary>
        /// Holds a selection callback that may be set before OnCreate, so it can be handed to the
        /// view model once that exists.
        /// </summary>
        private Action<EventInfo> _selectedAttachedEventAction;
        /// <summary>
        /// The details popup now shown, or null when none is open.
        /// </summary>
        private EventDetailsFragment _detailsPopup;

        private RecyclerView _eventsRecyclerView;
        private TextView _noEventsTextView;
        private ProgressBar _loadingIndicator;

        /// <summary>
        /// Called when Fragment is created.
        /// </summary>
        /// <param name="savedInstanceState">Contains data created during fragment creation.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Arguments must hold a JSON string under the JsonSerializedArguments key. A new view
            // model is built from it on each OnCreate, including when the fragment is recreated.
            var arguments = JsonConvert.DeserializeObject<EventsListViewArguments>(Arguments.GetString(IntentKeys.JsonSerializedArguments));
            ViewModel = new EventsViewModel(arguments)
            {
                EventSelectedAction = _selectedAttachedEventAction
            };
            _eventListAdapter = new EventInfoListAdapter(BaseActivity, ViewModel);
            _actionCallback = new EventsListActionCallback(ViewModel);

            ViewModel.DisplayEventInfo.Subscribe(eventPopupArgs =>
            {
                // A null value from DisplayEventInfo means any open popup should be closed.
                if (eventPopupArgs == null)
                {
                    if (_detailsPopup != null)
                    {
                        // Detaching the handler first keeps this dismiss from calling
                        // OnDetailsPopupDismissed back into the view model.
                        _detailsPopup.Dismissed -= OnEventDetailsDismissed;
                        // Allowing state loss lets the dismiss go ahead even after the fragment
                        // manager has saved state.
                        _detailsPopup.DismissAllowingStateLoss();
                        _detailsPopup = null;
                    }
                }
                else
                {
                    // A popup cannot be shown once state is saved, so the view model is told at
                    // once that it was dismissed, and its state still matches what is on screen.
                    if (!ParentFragmentManager.IsStateSaved)
                    {
                        _detailsPopup = BaseActivity.NavigationMgr.DisplayEventDetails(eventPopupArgs);
                        _detailsPopup.Dismissed += OnEventDetailsDismissed;
                    }
                    else
                    {
                        ViewModel.OnDetailsPopupDismissed();
                    }
                }
            }).DisposeWith(ViewModel.Disposables);

            // A change to either the sort order or the filters rebuilds the menu, so
            // OnCreateOptionsMenu redraws the sort icon and the filter marker.
            ViewModel.WhenAnyValue(vm => vm.EventSortOrder, vm => vm.AppliedFilters).Subscribe(x =>
            {
                BaseActivity.InvalidateOptionsMenu();
            }).DisposeWith(ViewModel.Disposables);

            ViewModel.WhenAnyValue(vm => vm.IsActionBarVisible).Subscribe(isVisible =>
            {
                if (isVisible)
                {
                    // The new action mode is also registered for disposal with the view model's
                    // disposables.
                    _actionMode = BaseActivity.StartSupportActionMode(_actionCallback).DisposeWith(ViewModel.Disposables);
                }
                else
                {
                    // Finishing and then clearing the field makes the title subscription below
                    // skip updates while no mode is open.
                    _actionMode?.Finish();
                    _actionMode = null;
                }
            }).DisposeWith(ViewModel.Disposables);

            // Titles that arrive while no action mode is open are dropped by the Where filter.
            ViewModel.WhenAnyValue(vm => vm.ActionBarTitle).Where(x => _actionMode != null).Subscribe(x => _actionMode.Title = x).DisposeWith(ViewModel.Disposables);
            ViewModel.ScrollToNewItem.Subscribe(x => 
            {
                // The list only jumps when its first visible item is at position 0. For example, a
                // new item at position 3 scrolls the list there only if the user is at the top, so
                // reading further down is not disturbed. _layoutManager is only set in
                // OnCreateView.
                if (_layoutManager.FindFirstVisibleItemPosition() == 0)
                {
                    _layoutManager.ScrollToPosition(x);
                }
            }).DisposeWith(ViewModel.Disposables);
        }

        /// <summary>
        /// Creates the Android view.
        /// </summary>
        /// <param name="inflater">Inflater.</param>
        /// <param name="container">Container.</param>
        /// <param name="savedInstanceState">Saved instance state.</param>
        /// <returns>View.</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar.Title = ViewModel.ScreenTitle;

            var view = inflater.Inflate(Resource.Layout.events_list_screen_layout, container, false);
            _eventsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.events_recycler_view);
            _noEventsTextView = view.FindViewById<TextView>(Resource.Id.events_fragment_no_events_text_view);
            _loadingIndicator = view.FindViewById<ProgressBar>(Resource.Id.loading_indicator);

            _layoutManager = new LinearLayoutManager(Activity);
            _eventsRecyclerView.SetAdapter(_eventListAdapter);
            _eventsRecyclerView.SetLayoutManager(_layoutManager);

            // These bindings use OnDestroyViewDisposables because the views they touch are
            // replaced each time the view is recreated.
            this.OneWayBind(ViewModel, vm => vm.NoDataReasonString, view => view._noEventsTextView.Text).DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.IsNoDataReasonVisible, view => view._noEventsTextView.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(OnDestroyViewDisposables);
            this.OneWayBind(ViewModel, vm => vm.IsLoadingIndicatorVisible, view => view._loadingIndicator.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(OnDestroyViewDisposables);

            // Whether this fragment adds menu items is decided by the view model.
            HasOptionsMenu = ViewModel.HasOptionsMenu;

            return view;
        }

        /// <summary>
        /// On start.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // Registered with OnStopDisposables, so the subscription is made again on every start
            // and ended at each stop.
            BaseActivity.NavigationDrawerStateChanged.Subscribe(OnNavigationDrawerStateChanged).DisposeWith(OnStopDisposables);
        }

        /// <summary>
        /// Called on view refresh.
        /// </summary>
        protected override void OnRefreshView()
        {
            // Queues an update with the default GuidList value before the base refresh runs.
            ViewModel.QueueEventsUpdate(default(GuidList));
            base.OnRefreshView();
        }

        /// <summary>
        /// Called on Fragment destroy.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The adapter lives from OnCreate to OnDestroy, longer than the view, so it is cleared
            // of views here before the view references are disposed.
            _eventListAdapter.ClearViews();
            Dispose(_eventsRecyclerView);
            Dispose(_noEventsTextView);
            Dispose(_loadingIndicator);
            Dispose(_layoutManager);
        }

        /// <summary>
        /// On destroy.
        /// </summary>
        public override void OnDestroy()
        {
            // Disposing the view model also ends every subscription made in OnCreate, including
            // the action mode registered with it.
            ViewModel.Dispose();
            Dispose(_eventListAdapter);
            _detailsPopup = null;
            base.OnDestroy();
        }

        #region Options menu methods

        /// <summary>
        /// Allows User Interface to respond to user interactions with the view.
        /// </summary>
        /// <param name="menu">Menu instance to add items to.</param>
        /// <param name="inflater">Inflater.</param>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.events_options_menu, menu);

            var item = menu.FindItem(Resource.Id.action_sort_events);
            item.SetTitle(Res.EventsFragmentSort);

            // The base icon reflects the current sort order.
            var imageResourceId = ResourceHelper.GetSortImageResource(ViewModel.EventSortOrder);
            var icon = ContextCompat.GetDrawable(Activity, imageResourceId);
            // When any filter is applied, the sort icon is drawn on top of a dark blue rectangle
            // to mark that filtering is active.
            if (ViewModel.AppliedFilters != EventFilters.None)
            {
                var circleDrawable = new ShapeDrawable(new global::Android.Graphics.Drawables.Shapes.RectShape());
                circleDrawable.Paint.Color = global::Android.Graphics.Color.DarkBlue;
                icon = new LayerDrawable(new Drawable[] { circleDrawable, icon });
            }

            item.SetIcon(icon);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Determines whether the specified item was selected by User.
        /// </summary>
        /// <param name="item">Item selected.</param>
        /// <returns>true if option menu was selected, else false.</returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_sort_events)
            {
                // Execute returns an observable, and Subscribe is what makes the command run.
                ViewModel.ShowSortFilterOptionsCommand.Execute(new System.Reactive.Unit()).Subscribe();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        /// <summary>
        /// Request to select individual event from among the list of events
        /// </summary>
        /// <param name="eventIdToDisplay">The event ID to display.</param>
        public void SelectIndividualEvent(Guid eventIdToDisplay, bool isUserSelected)
        {
            // The view model call is handed to RunOrQueue rather than called directly.
            RunOrQueue(() => ViewModel.TryDisplayEvent(eventIdToDisplay, isUserSelected));
        }

        /// <summary>
        /// Stores the callback and passes it to the view model right away if one exists. Otherwise
        /// OnCreate passes it on when the view model is built.
        /// </summary>
        public void SetSelectedEventAction(Action <EventInfo> selectedEventAction)
        {
            _selectedAttachedEventAction = selectedEventAction;
            if (ViewModel != null)
            {
                ViewModel.EventSelectedAction = _selectedAttachedEventAction;
            }
        }

        private void OnEventDetailsDismissed(object sender, EventArgs args)
        {
            // Keeps the view model's popup state in step when the user closes the popup.
            ViewModel.OnDetailsPopupDismissed();
        }

        void OnSortTypeSelected(object sender, DialogClickEventArgs args)
        {
            // args.Which is the index of the tapped dialog entry. It is mapped to a sort order by
            // the view model and then applied.
            var sortType = ViewModel.GetSortOrderAt(args.Which);
            ViewModel.SetSortOrder(sortType);
        }

        private void OnNavigationDrawerStateChanged(NavigationDrawerState state)
        {
            // Opening the drawer hides the action mode for a while, and a fully closed drawer
            // brings it back. Any other drawer state is ignored.
            if (state == NavigationDrawerState.Opening)
            {
                ViewModel.TemporarilyCloseActionMode();
            }
            else if (state == NavigationDrawerState.Closed)
            {
                ViewModel.RestoreActionMode();
            }
        }
    }
}
