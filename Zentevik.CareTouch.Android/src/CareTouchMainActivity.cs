using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Newtonsoft.Json;
using ReactiveUI;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// The CareEvent main screen: a toolbar, the screen chosen in the navigation drawer and the
    /// drawer itself. It keeps the foreground service running for the signed-in user, and opens the
    /// screen a notification, a link or another screen asks for through its intent.
    /// </summary>
    [Activity(Theme = "@style/Theme.AppCompat.Light.NoActionBar", LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class CareTouchMainActivity : BaseCareTouchActivity, DrawerLayout.IDrawerListener
    {
        private const string SpvScreenNavigationArgsKey = "MainNavigationActivity.SpvScreenNavigationArgs";
        private const string AlarmSnippetScreenNavigationArgsKey = "MainNavigationActivity.AlarmSnippetScreenNavigationArgs";

        private DrawerLayout _drawerLayout;
        private NavigationDrawerView _navigationDrawerView;
        private bool _isDrawerOpening;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The navigation manager is made before the layout, because the drawer inflated with
            // it navigates through the manager.
            CreateNavigationMgr(Resource.Id.main_content_frame);
            SetContentView(Resource.Layout.ActivityCareTouchMain);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            var drawerToggle = new ActionBarDrawerToggle(this, _drawerLayout, toolbar,
                Resource.String.MainNavigationActivityOpenDrawerAccess, Resource.String.MainNavigationActivityCloseDrawerAccess);
            _drawerLayout.AddDrawerListener(this);
            SetDrawerToggle(drawerToggle);
            drawerToggle.SyncState();

            _navigationDrawerView = FindViewById<NavigationDrawerView>(Resource.Id.navigation_view);
            // Every choice shows its screen, the screen shown already too.
            _navigationDrawerView.ViewModel.SetSelectedMenuItem
                .Subscribe(OnMenuItemSelected)
                .DisposeWith(OnDestroyDisposables);

            // The service keeps the link to the event server while the user is signed in, also
            // when no screen of the app is shown; it goes back to the login screen on log off.
            StartForegroundService(new Intent(this, typeof(AndroidForegroundService)));

            if (!ProcessIntent(Intent) && !ProcessExternalLaunch())
            {
                _navigationDrawerView.ViewModel.SetSelectedMenuItem.Execute(ApplicationScreens.Alerts).Subscribe();
            }
        }

        /// <summary>
        /// Opens the link received while logged off; false when there is none or it can't be opened.
        /// </summary>
        private bool ProcessExternalLaunch()
        {
            string data = ApplicationState.Instance.ExternalLaunchString;
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }
            ApplicationState.Instance.ExternalLaunchString = string.Empty;
            using ApplicationExternalLaunchMgr applicationExternalLaunchMgr = new ApplicationExternalLaunchMgr(new AlertHandler(this), NavigationMgr);
            return applicationExternalLaunchMgr.HandleUriRequest(data);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ProcessIntent(intent);
        }

        /// <summary>
        /// Opens the screen the intent asks for; false when it asks for none.
        /// </summary>
        private bool ProcessIntent(Intent intent)
        {
            var spvArgs = intent.GetStringExtra(SpvScreenNavigationArgsKey);
            if (!string.IsNullOrEmpty(spvArgs))
            {
                NavigationMgr.DisplaySinglePatientViewScreen(JsonConvert.DeserializeObject<SinglePatientViewArguments>(spvArgs), true);
                return true;
            }

            var alarmSnippetArgs = intent.GetStringExtra(AlarmSnippetScreenNavigationArgsKey);
            if (!string.IsNullOrEmpty(alarmSnippetArgs))
            {
                NavigationMgr.DisplayEventDetailsScreen(JsonConvert.DeserializeObject<EventDetailsPopupArguments>(alarmSnippetArgs));
                return true;
            }

            var screenSettings = intent.GetStringExtra(IntentKeys.JsonSerializedArguments);
            if (!string.IsNullOrEmpty(screenSettings))
            {
                NavigateToScreen(JsonConvert.DeserializeObject<NavigateToScreenSettings>(screenSettings));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the screen of a notification, with the item it names on it.
        /// </summary>
        private void NavigateToScreen(NavigateToScreenSettings settings)
        {
            // A critical notification is shown over the lock screen.
            if (settings.DismissKeygaurd)
            {
                SetShowWhenLocked(true);
                SetTurnScreenOn(true);
            }

            switch (settings.Screen)
            {
                case ApplicationScreens.ConversationDisplay:
                    NavigationMgr.DisplayTextMessagesScreen(new TextMessagesScreenArguments { DisplayTab = MessagesDisplayTab.Chats });
                    if (settings.SpecificItemToDisplay != Guid.Empty)
                    {
                        NavigationMgr.DisplayConversation(new ConversationScreenArguments { ConversationId = settings.SpecificItemToDisplay });
                    }
                    break;

                case ApplicationScreens.EventsDisplay:
                    NavigationMgr.DisplayCurrentEventsScreen(ToNullable(settings.SpecificItemToDisplay), settings.IsSelectedByUser);
                    break;

                case ApplicationScreens.LabsDisplay:
                    NavigationMgr.DisplayLabResultsScreen(ToNullable(settings.SpecificItemToDisplay));
                    break;

                default:
                    DisplayScreen(settings.Screen);
                    break;
            }
        }

        private static Guid? ToNullable(Guid id)
        {
            return id == Guid.Empty ? (Guid?)null : id;
        }

        private void OnMenuItemSelected(ApplicationScreens screen)
        {
            DisplayScreen(screen);
            _drawerLayout.CloseDrawers();
        }

        private void DisplayScreen(ApplicationScreens screen)
        {
            switch (screen)
            {
                case ApplicationScreens.Alerts:
                    NavigationMgr.DisplayCurrentEventsScreen();
                    break;

                case ApplicationScreens.Messages:
                    NavigationMgr.DisplayTextMessagesScreen(new TextMessagesScreenArguments());
                    break;

                case ApplicationScreens.LabsDisplay:
                    NavigationMgr.DisplayLabResultsScreen();
                    break;

                case ApplicationScreens.History:
                    NavigationMgr.DisplayHistoryScreen();
                    break;

                case ApplicationScreens.Census:
                    NavigationMgr.DisplayCensusScreen();
                    break;

                case ApplicationScreens.Bedside:
                    NavigationMgr.DisplayAssignmentsScreen();
                    break;

                case ApplicationScreens.Settings:
                    StartActivity(new Intent(this, typeof(SettingsActivity)));
                    break;

                case ApplicationScreens.About:
                    NavigationMgr.DisplayEulaScreen();
                    break;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's home button opens the drawer at a root screen; elsewhere it goes back.
            if (DrawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                _drawerLayout.CloseDrawers();
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            _drawerLayout.RemoveDrawerListener(this);
            base.OnDestroy();
        }

        #region DrawerLayout.IDrawerListener

        public void OnDrawerOpened(View drawerView)
        {
            _isDrawerOpening = false;
            DrawerStateSubject.OnNext(NavigationDrawerState.Opened);
        }

        public void OnDrawerClosed(View drawerView)
        {
            _isDrawerOpening = false;
            DrawerStateSubject.OnNext(NavigationDrawerState.Closed);
        }

        public void OnDrawerSlide(View drawerView, float slideOffset)
        {
        }

        public void OnDrawerStateChanged(int newState)
        {
            // The drawer starts to move while closed: it is being opened. Reported once per opening.
            if (newState != DrawerLayout.StateIdle && !_isDrawerOpening && !_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                _isDrawerOpening = true;
                DrawerStateSubject.OnNext(NavigationDrawerState.Opening);
            }
        }

        #endregion
    }
}
