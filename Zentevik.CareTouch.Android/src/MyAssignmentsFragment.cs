/*
 * Shows the user's assignments in a grid whose column count and item display style follow
 * SettingsMgr, driven by a MyAssignmentsViewModel created in OnCreate. OnCreateView wires the
 * RecyclerView, adapter and span lookup, then binds view-model and settings properties with
 * subscriptions that end through OnDestroyViewDisposables, so they live only as long as the view.
 * The adapter outlives views: it is started and stopped with the fragment, has its item views
 * cleared in OnDestroyView, and is disposed with the view model in OnDestroy.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Transitions;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using System;

namespace Zentevik.CareTouch.Android
{
    public class MyAssignmentsFragment : CareTouchFragmentReactive<MyAssignmentsViewModel>
    {
        private readonly SettingsMgr _settingMgr = SettingsMgr.Instance;

        private BedSectorListAdapter _bedSectorAdapter;
        private GridLayoutManager _gridLayout;
        private RecyclerView _sectorList;
        private TextView _noLocationsTextView;
        private ProgressBar _locationLoadingBar;

        public MyAssignmentsFragment()
        {
            RequiresPatientMonitoringConnection = true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The view model is built here, before OnCreateView, because the bindings and the span
            // lookup there dereference ViewModel.
            ViewModel = new MyAssignmentsViewModel();

            var displayType = SettingsMgr.Instance.BedSectorViewType;
            // The adapter is kept for the whole fragment rather than per view and starts in the
            // saved display style; later changes arrive through the BedSectorViewType
            // subscription.
            _bedSectorAdapter = new BedSectorListAdapter(Activity, displayType);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar!.Title = AppResx.MyAssignmentsFragmentTitle;

            View fragmentView = inflater.Inflate(Resource.Layout.my_assignment_fragment, container, false)!;
            _sectorList = fragmentView.FindViewById<RecyclerView>(Resource.Id.sector_list)!;

            _noLocationsTextView = fragmentView.FindViewById<TextView>(Resource.Id.no_locations_text);
            _noLocationsTextView.Text = AppResx.MyAssignmentsFragmentNoAssignments;

            _locationLoadingBar = fragmentView.FindViewById<ProgressBar>(Resource.Id.my_assignment_loading_indicator);

            // Limit the sizes of the recycled view pools
            _sectorList.GetRecycledViewPool()!.SetMaxRecycledViews(0, 24);
            _sectorList.GetRecycledViewPool()!.SetMaxRecycledViews(1, 10);
            _sectorList.HasFixedSize = true;
            
            _sectorList.SetAdapter(_bedSectorAdapter);

            _gridLayout = new GridLayoutManager(Activity, SettingsMgr.Instance.AssignmentScreenColumnCount);
            // The lookup reads ItemsToDisplay and the grid's current SpanCount on every call, so
            // bed sector rows keep filling the full width after the column count changes.
            _gridLayout.SetSpanSizeLookup(new MyGridLayoutManagerSpanSizeLookup(ViewModel!, _gridLayout));
            _sectorList.SetLayoutManager(_gridLayout);

            // True maps to Visible and false to Gone, so a hidden empty text or loading bar takes
            // no space in the layout.
            this.OneWayBind(ViewModel!, vm => vm.IsEmptyStringVisible, view => view._noLocationsTextView.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            this.OneWayBind(ViewModel!, vm => vm.IsLoadingIndicatorVisible, view => view._locationLoadingBar.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            // WhenAnyValue emits the current list at once and again each time the property is set,
            // so the adapter is filled as soon as the view exists.
            this.WhenAnyValue(x => x.ViewModel!.ItemsToDisplay)
                .Subscribe(newItems => _bedSectorAdapter.SetManagedItems(newItems))
                .DisposeWith(OnDestroyViewDisposables);

            // The current setting is also emitted right away; Where drops it when it equals the
            // span count given at construction, so the grid reflows only on a real change.
            // Example: SpanCount 3 and the setting becomes 4, so the value passes, bed sector rows
            // span 4 and other items sit four to a row.
            this.WhenAnyValue(x => x._settingMgr.AssignmentScreenColumnCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(x => x != _gridLayout.SpanCount)
                .Subscribe(x => 
                {
                    TransitionManager.BeginDelayedTransition(_sectorList);
                    _gridLayout.SpanCount = x;
                    // Every item is rebound so the grid recomputes its rows with the new span
                    // count, including the widened bed sector items.
                    _bedSectorAdapter.NotifyDataSetChanged();
                })
                .DisposeWith(OnDestroyViewDisposables);

            // Also picks up changes made by the expand/collapse toggle in MyBedsFragment, which
            // writes the same setting.
            this.WhenAnyValue(x => x._settingMgr.BedSectorViewType)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(displayType => _bedSectorAdapter.SetViewDisplayType(displayType))
                .DisposeWith(OnDestroyViewDisposables);

            HasOptionsMenu = true;
            return fragmentView;
        }

        public override void OnStart()
        {
            base.OnStart();
            _bedSectorAdapter.Start();
        }

        public override void OnStop()
        {
            _bedSectorAdapter.Stop();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            // The views returned by ClearViews go to DisposeWithViews, while the adapter itself is
            // kept for a possible later view.
            DisposeWithViews(_bedSectorAdapter.ClearViews(false));
            Dispose(_sectorList);
            Dispose(_noLocationsTextView);
            Dispose(_locationLoadingBar);

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            ViewModel!.Dispose();
            Dispose(_bedSectorAdapter);

            base.OnDestroy();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.my_assignment_menu, menu);

            var settingItem = menu.FindItem(Resource.Id.scrennSettings)!;
            var assignmentItem = menu.FindItem(Resource.Id.stuffAssignment)!;
            settingItem.SetTitle(AppResx.SettingsScreenTitle);
            assignmentItem.SetTitle(AppResx.AssignmentScreenManageAssignmentsMenu);

            // These flags are read once when the menu is built, so a later change shows only after
            // the menu is created again.
            settingItem.SetVisible(ViewModel!.AreDisplaySettingsVisible);
            assignmentItem.SetVisible(ViewModel!.IsStaffAssignmentsMenuVisible);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.scrennSettings)
            {
                // Execute returns an observable that runs the command only when subscribed, so the
                // empty Subscribe is what triggers it.
                ViewModel!.ShowScreenSettingsCommand.Execute().Subscribe();
                return true;
            }
            else if (item.ItemId == Resource.Id.stuffAssignment)
            {
                BaseActivity.NavigationMgr.DisplayStaffAssignmentsScreen();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
