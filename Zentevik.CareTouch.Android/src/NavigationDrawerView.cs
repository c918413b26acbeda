/*
 * Fills the main screen's navigation drawer from a NavigationDrawerViewModel. It builds one menu
 * item for each menu entry in the view model, keeps their titles, unread counts and visibility up
 * to date, and shows the signed-in user's name, username and status icon in the header. Selecting
 * an item casts its id back to an ApplicationScreens value and runs the view model's selection
 * command; SelectedMenuItem then decides which item is checked. The host activity's drawer state
 * stream tells the view model when the drawer opens or closes. Every subscription is added to the
 * view model's Disposables collection.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.View;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.DrawerLayout.Widget;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using AndroidX.AppCompat.Widget;
using Android.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using Google.Android.Material.Navigation;
using Android.Runtime;
using Zentevik.Platform.Android;
using CareEvent.EventCommunication.Model;
using System.Reactive.Concurrency;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// View for <see cref="NavigationDrawerViewModel"/>
    /// </summary>
    public class NavigationDrawerView : NavigationView, NavigationView.IOnNavigationItemSelectedListener, IViewFor<NavigationDrawerViewModel>
    {
        private readonly BaseCareTouchActivity _parentActivity;
        private readonly FragmentNavigationMgr _navigationMgr;
        private NavigationDrawerViewModel _viewModel;
        private readonly ImageView _userStatusImageView;
        private readonly TextView _displayNameTextView;
        private readonly TextView _usernameTextView;

        /// <summary>
        /// The drawer of the main screen, inflated with it: it navigates through that activity's
        /// navigation manager, which must exist before the drawer is inflated.
        /// </summary>
        public NavigationDrawerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The context must be a BaseCareTouchActivity; the cast throws InvalidCastException
            // otherwise.
            _parentActivity = (BaseCareTouchActivity)context;
            // Must be read before the ViewModel assignment below, because the ViewModel setter
            // passes this manager to every view model it receives.
            _navigationMgr = _parentActivity.NavigationMgr;

            var headerView = InflateHeaderView(Resource.Layout.layout_main_navigation_drawer_header);
            _userStatusImageView = headerView.FindViewById<ImageView>(Resource.Id.statusImageView);
            _displayNameTextView = headerView.FindViewById<TextView>(Resource.Id.userFullNameTextView);
            _usernameTextView = headerView.FindViewById<TextView>(Resource.Id.nameTextView);
            // The signed-in user's header leads to the user's status screen.
            headerView.Click += (sender, args) =>
            {
                // The drawer closes after navigating only when its parent is a DrawerLayout;
                // otherwise the null-conditional call does nothing.
                _navigationMgr.DisplayStatusScreen();
                (Parent as DrawerLayout)?.CloseDrawers();
            };

            // The view itself handles item selection through OnNavigationItemSelected.
            SetNavigationItemSelectedListener(this);
            ViewModel = new NavigationDrawerViewModel();

            // Each menu item's id is its screen's value, as OnNavigationItemSelected reads it.
            foreach (var menuItemViewModel in ViewModel.MenuItems)
            {
                // Group and order are both 0. The subscription below replaces this title straight
                // away with the combined title.
                var menuItem = Menu.Add(0, (int)menuItemViewModel.ScreenType, 0, menuItemViewModel.MenuTitle);
                menuItem.SetIcon(GetMenuIconResource(menuItemViewModel.ScreenType));
                // A null or empty unread count leaves the plain title; for example, title Messages
                // with count 3 becomes Messages (3).
                menuItemViewModel.WhenAnyValue(x => x.MenuTitle, x => x.UnreadItemsCount,
                        (title, unreadCount) => string.IsNullOrEmpty(unreadCount) ? title : string.Format("{0} ({1})", title, unreadCount))
                    .Subscribe(title => menuItem.SetTitle(title))
                    .DisposeWith(ViewModel.Disposables);
                // Items are hidden or shown as IsVisible changes; they are never removed from the
                // menu.
                menuItemViewModel.WhenAnyValue(x => x.IsVisible)
                    .Subscribe(isVisible => menuItem.SetVisible(isVisible))
                    .DisposeWith(ViewModel.Disposables);
            }

            this.OneWayBind(ViewModel, vm => vm.DisplayName, view => view._displayNameTextView.Text)
                .DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.Username, view => view._usernameTextView.Text)
                .DisposeWith(ViewModel.Disposables);
            // A status change passes through two mappings: first from status to icon type, then
            // from icon type to drawable.
            this.WhenAnyValue(x => x.ViewModel.UserStatus)
                .Subscribe(status => _userStatusImageView.SetImageResource(GetUserStatusIconResource(ToUserStatusIconType(status))))
                .DisposeWith(ViewModel.Disposables);
            // The enum cast matches the item ids given in Menu.Add, so the selected screen checks
            // its own item.
            this.WhenAnyValue(x => x.ViewModel.SelectedMenuItem)
                .Subscribe(screen => SetCheckedItem((int)screen))
                .DisposeWith(ViewModel.Disposables);

            // Only the opened and closed states have an effect; see
            // OnNavigationDrawerStateChanged.
            _parentActivity.NavigationDrawerStateChanged
                .Subscribe(OnNavigationDrawerStateChanged)
                .DisposeWith(ViewModel.Disposables);
        }

        /// <summary>
        /// Any status without an arm of its own shows the Offline icon type.
        /// </summary>
        private static UserStatusIconTypes ToUserStatusIconType(UserStatuses status)
        {
            return status switch
            {
                UserStatuses.Available => UserStatusIconTypes.Online,
                UserStatuses.Busy => UserStatusIconTypes.Busy,
                UserStatuses.Offline => UserStatusIconTypes.Away,
                _ => UserStatusIconTypes.Offline
            };
        }

        /// <summary>
        /// Screens with no entry get 0 instead of a drawable id.
        /// </summary>
        private int GetMenuIconResource(ApplicationScreens screenType)
        {
            return screenType switch
            {
                ApplicationScreens.Bedside   => Resource.Drawable.ic_menu_bedside,
                ApplicationScreens.Messages  => Resource.Drawable.ic_menu_message,
                ApplicationScreens.Spectacles=> Resource.Drawable.ic_menu_bed_lift,
                ApplicationScreens.About=> Resource.Drawable.ic_menu_info,
                ApplicationScreens.Alerts    => Resource.Drawable.ic_menu_alert,
                ApplicationScreens.Settings  => Resource.Drawable.ic_menu_settings,
                ApplicationScreens.WeSee     => Resource.Drawable.ic_menu_wesee,
                ApplicationScreens.TestTools => Resource.Drawable.ic_menu_testtools,
                _ => 0
            };
        }

        /// <summary>
        /// Returns 0 for any icon type without an entry.
        /// </summary>
        private int GetUserStatusIconResource(UserStatusIconTypes iconType)
        {
            return iconType switch
            {
                UserStatusIconTypes.Online => Resource.Drawable.ic_status_online,
                UserStatusIconTypes.Busy => Resource.Drawable.ic_status_busy,
                UserStatusIconTypes.Offline => Resource.Drawable.ic_status_offline,
                UserStatusIconTypes.Away => Resource.Drawable.ic_status_away,
                _ => 0
            };
        }

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup disposes the view model and the three header views held in fields,
            // before the base view is disposed.
            if (disposing)
            {
                ViewModel.Dispose();
                _userStatusImageView.Dispose();
                _displayNameTextView.Dispose();
                _usernameTextView.Dispose();
            }
            base.Dispose(disposing);
        }

        public bool OnNavigationItemSelected(IMenuItem menuItem)
        {
            // The constructor set each item's id from its screen value, so this cast gives back
            // that screen.
            var applicationScreen = (ApplicationScreens)menuItem.ItemId;
            // Subscribing is what makes the ReactiveCommand run; its result is ignored.
            ViewModel.SetSelectedMenuItem.Execute(applicationScreen).Subscribe();
            // Returning true tells the NavigationView to show this item as selected.
            return true;
        }

        private void OnNavigationDrawerStateChanged(NavigationDrawerState state)
        {
            // Any other state leaves the view model untouched.
            switch (state)
            {
                case NavigationDrawerState.DrawerOpened: ViewModel.OnViewVisibleBase(); break;
                case NavigationDrawerState.Closed: ViewModel.OnViewHiddenBase(); break;
            }
        }

        public NavigationDrawerViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Every assignment, including the one in the constructor, gives the view model the
                // stored navigation manager and a new AlertHandler for the parent activity. So
                // _navigationMgr and _parentActivity must be set before this runs.
                _viewModel = value;
                _viewModel.NavigationMgr = _navigationMgr;
                _viewModel.AlertHandler = new AlertHandler(_parentActivity);
            }
        }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException.
            set => ViewModel = (NavigationDrawerViewModel)value!;
        }
    }
}
