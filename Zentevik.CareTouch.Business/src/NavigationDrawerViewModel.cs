/*
 * Builds the drawer's menu once in the constructor and keeps it in step with the signed-in user.
 * The user's name and status come from reactive bindings on the authentication manager. A second
 * subscription hides the Messages item while text messaging is disabled. All of these
 * subscriptions are tied to the view model's Disposables. The alerts badge is read from the
 * provider's unread count each time the view becomes visible, so it is not live while the drawer
 * stays open. SetSelectedMenuItem is the only writer of SelectedMenuItem.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// View model of the main screen's navigation drawer: the signed-in user, the screens it offers and the one
    /// chosen.
    /// </summary>
    public class NavigationDrawerViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by OnViewVisible, to read the unread event count.
        /// </summary>
        private readonly CareTouchProvider _provider;
        /// <summary>
        /// Kept as a field so OnViewVisible can set its badge. The Messages item only needs to be
        /// captured by the subscription below, so it stays a local.
        /// </summary>
        private readonly NavigationMenuItemViewModel _alertsMenuItem;

        /// <summary>
        /// The display name, or the user name when there is none.
        /// </summary>
        [ObservableAsProperty]
        public string DisplayName { get; }

        [ObservableAsProperty]
        public string Username { get; }

        [ObservableAsProperty]
        public UserStatuses UserStatus { get; }

        /// <summary>
        /// The screen last chosen in the drawer; the main screen shows it.
        /// </summary>
        [Reactive]
        public ApplicationScreens SelectedMenuItem { get; private set; }

        /// <summary>
        /// The drawer's items; their <see cref="ApplicationScreens"/> values are the menu item ids.
        /// </summary>
        public List<NavigationMenuItemViewModel> MenuItems { get; }

        public ReactiveCommand<ApplicationScreens, ApplicationScreens> SetSelectedMenuItem { get; }

        /// <summary>
        /// Uses the app-wide shared instances.
        /// </summary>
        public NavigationDrawerViewModel() : this(AuthenticationMgr.Instance, CareTouchProvider.Instance)
        {
        }

        public NavigationDrawerViewModel(AuthenticationMgr authMgr, CareTouchProvider provider)
        {
            _provider = provider;
            // Alerts and Messages are created before the list, so that the badge code and the
            // visibility subscription can reach them.
            _alertsMenuItem = CreateMenuItem(ApplicationScreens.Alerts, AppResx.EventsScreenTitleCurrent);
            var messagesMenuItem = CreateMenuItem(ApplicationScreens.Messages, AppResx.MessageFragmentTitle);
            MenuItems = new List<NavigationMenuItemViewModel>
            {
                _alertsMenuItem,
                CreateMenuItem(ApplicationScreens.History, AppResx.EventsScreenTitleHistory),
                CreateMenuItem(ApplicationScreens.LabsDisplay, AppResx.EventsScreenTitleLabs),
                messagesMenuItem,
                CreateMenuItem(ApplicationScreens.Bedside, AppResx.MyAssignmentsFragmentTitle),
                CreateMenuItem(ApplicationScreens.Census, AppResx.CensusScreenTitle),
                CreateMenuItem(ApplicationScreens.Settings, AppResx.SettingsScreenTitle)
            };

            // Recomputed whenever either value changes. Because IsNullOrEmpty is used, both a null
            // and an empty display name fall back: display name "" with user name "jdoe" shows
            // "jdoe".
            authMgr.WhenAnyValue(x => x.DisplayName, x => x.Username, (displayName, username) => string.IsNullOrEmpty(displayName) ? username : displayName)
                .ToPropertyEx(this, x => x.DisplayName)
                .DisposeWith(Disposables);
            authMgr.WhenAnyValue(x => x.Username)
                .ToPropertyEx(this, x => x.Username)
                .DisposeWith(Disposables);
            authMgr.WhenAnyValue(x => x.UserStatus)
                .ToPropertyEx(this, x => x.UserStatus)
                .DisposeWith(Disposables);
            // WhenAnyValue also emits the current value, so the Messages item is hidden or shown
            // right at construction, not only on a later change.
            authMgr.WhenAnyValue(x => x.DisabledFeatures)
                .Subscribe(x => messagesMenuItem.IsVisible = !x.HasFlag(ExcludedFeatures.TextMessaging))
                .DisposeWith(Disposables);

            // The command's result is the chosen screen, so subscribers to the command see each
            // choice as well as the property change.
            SetSelectedMenuItem = ReactiveCommand.Create<ApplicationScreens, ApplicationScreens>(screen => SelectedMenuItem = screen);
        }

        /// <summary>
        /// The open drawer shows the current number of unread events.
        /// </summary>
        public override void OnViewVisible()
        {
            var unreadCount = _provider.GetCurrentUnreadEventsCount();
            // A count of 3 shows "3". A count of 0 or less becomes an empty text rather than "0".
            _alertsMenuItem.UnreadItemsCount = unreadCount > 0 ? unreadCount.ToString() : string.Empty;
        }

        private static NavigationMenuItemViewModel CreateMenuItem(ApplicationScreens screen, string title)
        {
            // Every item starts visible; only the Messages item is toggled afterwards.
            return new NavigationMenuItemViewModel { ScreenType = screen, MenuTitle = title, IsVisible = true };
        }
    }
}
