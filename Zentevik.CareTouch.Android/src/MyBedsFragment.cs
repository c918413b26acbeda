/*
 * Lists the bed sectors available from MobilityConnectionService and offers a route to the All
 * Beds screen, either by tapping the empty-state layout or through the options menu. Refreshes
 * happen only while the fragment is started: OnStart subscribes to the service's bed-list
 * notification on the main thread, and each notification pulls the current bed sectors into the
 * adapter and swaps between the list and the empty layout. The adapter is created once in OnCreate
 * and lives until OnDestroy, while views and the click handler are released in OnDestroyView.
 */
using Android.OS;
using Android.Widget;
using Android.Views;
using System;
using ReactiveUI;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// This fragment shows the list of beds that can be logged/transferred against (a.k.a My Beds).
    /// Additionally, a user can navigate to the list of beds within the unit (a.k.a All Beds)
    /// </summary>
    public class MyBedsFragment : CareTouchFragment
    {
        private BedSectorListAdapter _bedSectorAdapter;
        private RecyclerView _bedSectorList;
        private LinearLayout _emptyViewLayout;
        private View _loadingIndicator;

        private void UpdateUI()
        {
            // Only this method changes the indicator, hiding it once any bed list notification has
            // arrived.
            _loadingIndicator.Visibility = ViewStates.Gone;

            // The list is read fresh from the service on each call; the notification's own value
            // is ignored.
            var availableBeds = MobilityConnectionService.Instance.GetAvailableBedSectors();
            _bedSectorAdapter.SetManagedItems(availableBeds);

            // Branching on the adapter count after SetManagedItems means zero sectors hides the
            // list and shows the prompt to add beds.
            if (_bedSectorAdapter.ItemCount > 0)
            {
                _emptyViewLayout.Visibility = ViewStates.Gone;
                _bedSectorList.Visibility = ViewStates.Visible;
            }
            else
            {
                _emptyViewLayout.Visibility = ViewStates.Visible;
                _bedSectorList.Visibility = ViewStates.Gone;
            }
        }

        private void OnEmptyLayoutClicked(object sender, EventArgs args)
        {
            DisplayAllBedsScreen();
        }

        /// <summary>
        /// Shared by the empty-layout tap and the findMoreBeds menu item, and opens All Beds as a
        /// temporary fragment.
        /// </summary>
        private void DisplayAllBedsScreen()
        {
            var allBedsFragment = new AllBedsFragment();
            BaseActivity.NavigationMgr.DisplayTemporaryFragment(allBedsFragment);
        }

        public MyBedsFragment()
        {
            RequiresPatientMonitoringConnection = true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var displayType = SettingsMgr.Instance.BedSectorViewType;
            _bedSectorAdapter = new BedSectorListAdapter(Activity, displayType);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar!.Title = AppResx.MyBedsScreenTitleCareEvent;

            var view = inflater.Inflate(Resource.Layout.my_beds_fragment, container, false)!;
            _bedSectorList = view.FindViewById<RecyclerView>(Resource.Id.my_beds_list)!;

            _emptyViewLayout = view.FindViewById<LinearLayout>(Resource.Id.add_beds_layout)!;
            _loadingIndicator = view.FindViewById<ProgressBar>(Resource.Id.loadingIndicator)!;

            var headerText = view.FindViewById<TextView>(Resource.Id.add_beds_header_text)!;
            headerText.Text = AppResx.AllBedsScreenSelectBeds;

            // Paired with the removal in OnDestroyView so the handler does not tie this fragment
            // to a released layout.
            _emptyViewLayout.Click += OnEmptyLayoutClicked;

            _bedSectorList.SetAdapter(_bedSectorAdapter);
            _bedSectorList.SetLayoutManager(new LinearLayoutManager(Activity));

            HasOptionsMenu = true;
            return view;
        }

        public override void OnStart()
        {
            // The subscription goes into OnStopDisposables, so it ends at stop and is made again
            // on the next start; ObserveOn puts UpdateUI on the main thread because it changes
            // views.
            MobilityConnectionService.Instance.BedListReceivedSubject
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => 
                {
                    UpdateUI();
                })
                .DisposeWith(OnStopDisposables);
            _bedSectorAdapter.Start();
            base.OnStart();
        }

        public override void OnStop()
        {
            _bedSectorAdapter.Stop();

            base.OnStop();
        }

        public override void OnDestroyView()
        {
            DisposeWithViews(_bedSectorAdapter.ClearViews(false));
            Dispose(_bedSectorList);

            _emptyViewLayout.Click -= OnEmptyLayoutClicked;
            Dispose(_emptyViewLayout);

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            // Disposed only here because the same adapter is reused across view recreations
            // between OnCreate and OnDestroy.
            Dispose(_bedSectorAdapter);

            base.OnDestroy();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.my_beds_menu, menu);

            var settingItem = menu.FindItem(Resource.Id.scrennSettings)!;
            settingItem.SetTitle(AppResx.AssignmentScreenExpandCollapse);

            // The icon reflects the current display style; any value other than Expanded or
            // Collapsed keeps the icon from the menu resource.
            switch (_bedSectorAdapter.ViewDisplayType)
            {
                case BedSectorDisplayType.Expanded:
                    settingItem.SetIcon(Resource.Drawable.ic_assignment_expand);
                    break;

                case BedSectorDisplayType.Collapsed:
                    settingItem.SetIcon(Resource.Drawable.ic_assignment_collapse);
                    break;
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.scrennSettings:
                    // Toggle the display state
                    var settings = SettingsMgr.Instance;
                    // Anything not Expanded becomes Expanded, so each tap flips between the two
                    // styles.
                    if (_bedSectorAdapter.ViewDisplayType == BedSectorDisplayType.Expanded)
                    {
                        _bedSectorAdapter.SetViewDisplayType(BedSectorDisplayType.Collapsed);
                    }
                    else
                    {
                        _bedSectorAdapter.SetViewDisplayType(BedSectorDisplayType.Expanded);
                    }
                    // Saving the value also reaches MyAssignmentsFragment, which observes
                    // BedSectorViewType and applies it to its own adapter while its view exists.
                    settings.BedSectorViewType = _bedSectorAdapter.ViewDisplayType;

                    // Rebuilding the menu runs OnCreateOptionsMenu again so the icon matches the
                    // new style.
                    Activity!.InvalidateOptionsMenu();
                    return true;

                case Resource.Id.findMoreBeds:
                    DisplayAllBedsScreen();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
