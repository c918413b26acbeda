/*
 * Shows one patient's details as tabs in a ViewPager, with a view model built from JSON arguments
 * stored in the fragment's Bundle. Tabs follow the view model's AvailableTabs: each change
 * refreshes the pager adapter and gives every tab a custom header with an icon for its kind,
 * styling the one at SelectedIndex. Page changes write back to SelectedIndex, and a single-line
 * title in the action bar is bound to ViewHeaderString rendered from HTML. View-bound
 * subscriptions go into OnDestroyViewDisposables, while the pager adapter and view model are
 * disposed in OnDestroy.
 */
using System;
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    public class SinglePatientViewFragment : CareTouchFragmentReactive<SinglePatientViewViewModel>, ViewPager.IOnPageChangeListener
    {

        private SinglePatientViewPagerAdapter _pageAdapter;
        private PatientDetailsSelectedTabListener _tabListener;
        private ViewPager _viewPager;
        private TabLayout _tabLayout;
        private TextView _headerView;

        protected override bool HandleBackButtonPress()
        {
            // Back finishes the whole activity only when both the view model settings and the
            // application state allow it; otherwise the base handling applies.
            if (ViewModel.Settings.ExitAppOnBack && ApplicationState.Instance.ExitActivityOnBackButton)
            {
                Activity.Finish();
                return true;
            }
            return base.HandleBackButtonPress();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Arguments must hold a JSON string under the key
            // "IntentKeys.JsonSerializedArguments", which is deserialized into
            // SinglePatientViewArguments.
            var args = JsonConvert.DeserializeObject<SinglePatientViewArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));
            ViewModel = new SinglePatientViewViewModel(args);
            // Built in OnCreate with ChildFragmentManager so it outlives view recreation; it is
            // disposed in OnDestroy.
            _pageAdapter = new SinglePatientViewPagerAdapter(ViewModel, ChildFragmentManager);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.single_patient_view, container, false);

            _viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.singlePatientTabs);
            _tabListener = new PatientDetailsSelectedTabListener(_viewPager, Resources);
            _viewPager.Adapter = _pageAdapter;
            // SetupWithViewPager creates tabs from the adapter's pages, and the subscription below
            // then customizes them by position.
            _tabLayout.SetupWithViewPager(_viewPager);
            _tabLayout.AddOnTabSelectedListener(_tabListener);

            this.WhenAnyValue(x => x.ViewModel.AvailableTabs)
                .Subscribe(tabs =>
                {
                    // The adapter is notified first so the TabLayout rebuilds its tabs for the new
                    // list before GetTabAt(index) is used; index follows the order of tabs.
                    _pageAdapter.NotifyDataSetChanged();
                    int index = 0;
                    foreach (var tab in tabs)
                    {
                        var tabCustomView = inflater.Inflate(Resource.Layout.patient_detail_tab_header_item, null);
                        // Tab kinds not listed here keep the layout's default icon.
                        switch (tab)
                        {
                            case SinglePatientViewTabs.Patient:
                                tabCustomView.FindViewById<ImageView>(Resource.Id.patientDetailsIcon).SetImageDrawable(Activity.GetDrawable(Resource.Drawable.ic_patient_clipboard));
                                break;
                            case SinglePatientViewTabs.Vital:
                                tabCustomView.FindViewById<ImageView>(Resource.Id.patientDetailsIcon).SetImageDrawable(Activity.GetDrawable(Resource.Drawable.ic_heart));
                                break;
                            case SinglePatientViewTabs.Liveview:
                                tabCustomView.FindViewById<ImageView>(Resource.Id.patientDetailsIcon).SetImageDrawable(Activity.GetDrawable(Resource.Drawable.ic_live_view));
                                break;
                            case SinglePatientViewTabs.Calendar:
                                tabCustomView.FindViewById<ImageView>(Resource.Id.patientDetailsIcon).SetImageDrawable(Activity.GetDrawable(Resource.Drawable.ic_month_calendar));
                                break;
                        }
                        var tabCustom = _tabLayout.GetTabAt(index);
                        tabCustom.SetCustomView(tabCustomView);
                        // Only the tab at SelectedIndex gets selected styling; for example,
                        // SelectedIndex 2 with tabs Patient, Vital and Liveview styles Liveview.
                        if (index == ViewModel.SelectedIndex)
                        {
                            _tabListener.UpdateUIForSelectedTab(tabCustom);
                        }
                        index++;
                    }
                }).DisposeWith(OnDestroyViewDisposables);

            // Jumps to the saved page without animation, before this fragment is added as a page
            // listener, so the jump does not write SelectedIndex back.
            _viewPager.SetCurrentItem(ViewModel.SelectedIndex, false);
            _viewPager.AddOnPageChangeListener(this);

            _headerView = new TextView(Activity)
            {
                Gravity = GravityFlags.CenterVertical
            };
            TextViewCompat.SetTextAppearance(_headerView, Resource.Style.TextAppearance_AppCompat_Title);
            _headerView.SetSingleLine(true);
            _headerView.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;
            SetCustomHeaderView(_headerView);

            // The header shows ViewHeaderString converted from HTML into styled text by
            // Utils.FromHtml.
            this.OneWayBind(ViewModel, vm => vm.ViewHeaderString, view => view._headerView.TextFormatted, value => Utils.FromHtml(value))
                .DisposeWith(OnDestroyViewDisposables);

            HasOptionsMenu = true;
            return view;
        }

        public override void OnDestroyView()
        {
            // Listeners are removed before the views holding them are disposed.
            _tabLayout.RemoveOnTabSelectedListener(_tabListener);
            _viewPager.RemoveOnPageChangeListener(this);
            Dispose(_viewPager);
            Dispose(_tabLayout);
            Dispose(_tabListener);
            Dispose(_headerView);
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            Dispose(_pageAdapter);
            Dispose(ViewModel);
            base.OnDestroy();
        }

        public void OnPageScrollStateChanged(int state)
        {

        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        public void OnPageSelected(int position)
        {
            // Keeps SelectedIndex in step with swipes and taps, so a rebuilt view or a tab refresh
            // restores this page.
            ViewModel.SelectedIndex = position;
        }
    }
}
