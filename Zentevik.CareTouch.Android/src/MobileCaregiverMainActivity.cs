/*
 * Runs the caregiver's main screen and ties its lifecycle to the mobility connection service.
 * OnCreate subscribes to lockdown responses, authentication results and connection status, builds
 * the navigation manager on the beds screen, handles any pending external launch string, and, if
 * the credential API is available, listens for user changes and fetches the current user in the
 * background. OnStart and OnStop start and stop the connection service. A failed authentication or
 * lockdown response logs off and sends the user to the login activity with the error text. Intents
 * carrying serialized live-view arguments, from creation or from OnNewIntent, open the live view.
 * Every subscription is disposed through OnDestroyDisposables.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using CareEvent.EventCommunication.Model;
using Newtonsoft.Json;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.Platform;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform.Android;
using ReactiveUI;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// SingleTask makes a relaunch reuse this instance and deliver its intent to OnNewIntent, and
    /// the listed configuration changes do not recreate the activity.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden, LaunchMode = LaunchMode.SingleTask)]
    public class MobileCaregiverMainActivity : BaseCareTouchActivity
    {
        private void ProcessIntent(Intent intent)
        {
            // A missing or empty extra leaves the current screen unchanged.
            if (!string.IsNullOrEmpty(intent.GetStringExtra("IntentKeys.JsonSerializedArguments")))
            {
                LiveDataViewArguments liveViewArgs = JsonConvert.DeserializeObject<LiveDataViewArguments>(intent.GetStringExtra("IntentKeys.JsonSerializedArguments"));
                NavigationMgr.DisplayLiveViewScreen(liveViewArgs, false);
            }
        }

        private void UpdateUserCredentials(ImprivataUserCredentials credentials)
        {
            // The && short-circuits, so an empty username never reaches SetUserInfo. Credentials
            // are pushed and the activity rebuilt only when SetUserInfo returns true.
            if (credentials.Username.IsNonEmpty() && MobilityConnectionService.Instance.SetUserInfo(credentials.Username.ToInsecureString(), credentials.Password.ToInsecureString(), forceRestart: false))
            {
                UserCredentials userCredentials = new UserCredentials
                {
                    Username = credentials.Username.ToInsecureString(),
                    Password = credentials.Password.ToInsecureString()
                };
                // Execute on a ReactiveCommand runs only once subscribed, so the empty Subscribe
                // is what actually applies the credentials.
                AuthenticationMgr.Instance.SetUserCredentialsCommand.Execute(userCredentials).Subscribe();
                // Recreate runs OnCreate again, renewing every subscription under the new user.
                Recreate();
            }
        }

        /// <summary>
        /// Started through Task.Run from OnCreate, so the await does not hold up activity creation.
        /// </summary>
        private async Task GetImprivataCredentials()
        {
            ImprivataUserCredentials credentials = await ImprivataApi.Instance.GetCurrentUserInfo();
            if (credentials.Username.IsNonEmpty())
            {
                // The result may arrive after the activity is gone, so the work is marshalled to
                // the UI thread and skipped once the activity is destroyed.
                RunOnUiThread(delegate
                {
                    if (!IsDestroyed)
                    {
                        UpdateUserCredentials(credentials);
                    }
                });
            }
        }

        private void NavigateToLoginScreen(string error = "")
        {
            Intent intent = new Intent(this, typeof(UserLoginActivity));
            intent.PutExtra("IdentificationActivity.ReconnectErrorKey", error);
            // NewTask with ClearTask removes this activity from the task, so Back from the login
            // screen cannot return here.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MobilityConnectionService.Instance.LockdownResponseReceived
                .Subscribe(OnLockdownResponse).DisposeWith(base.OnDestroyDisposables);
            // WhenAnyValue emits the current value on subscription, and Skip(1) drops it so only
            // later authentication results are handled.
            MobilityConnectionService.Instance.WhenAnyValue((MobilityConnectionService x) => x.AuthenticationResult).Skip(1)
                .Subscribe(OnAuthenticationResult).DisposeWith(base.OnDestroyDisposables);
            // This one keeps the initial emission, so the menu is refreshed once right away.
            MobilityConnectionService.Instance.WhenAnyValue((MobilityConnectionService x) => x.ConnectionStatus)
                .Subscribe(OnConnectionStatusChanged).DisposeWith(base.OnDestroyDisposables);
            CreateNavigationMgr(16908290);
            NavigationMgr.DisplayMobileCaregiverBedsScreen();
            string data = ApplicationState.Instance.ExternalLaunchString;
            if (!string.IsNullOrEmpty(data))
            {
                // The string is cleared before it is handled, so a later OnCreate, for example
                // after Recreate, does not process the same launch request again.
                ApplicationState.Instance.ExternalLaunchString = string.Empty;
                using ApplicationExternalLaunchMgr applicationExternalLaunchMgr = new ApplicationExternalLaunchMgr(new AlertHandler(this), NavigationMgr);
                // The manager is disposed when the if block ends.
                applicationExternalLaunchMgr.HandleUriRequest(data);
            }

            ImprivataApi imprivataApi = ImprivataApi.Instance;
            if (imprivataApi.IsAvailable)
            {
                // UpdateUserCredentials may call Recreate, so changes are observed on the main
                // thread scheduler.
                imprivataApi.UserChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(UpdateUserCredentials)
                    .DisposeWith(OnDestroyDisposables);
                imprivataApi.ErrorDetected.Subscribe(delegate(string errorMsg)
                {
                    LogMgr.Instance.LogToServer(errorMsg, EventLogSeverities.Warning);
                }).DisposeWith(base.OnDestroyDisposables);
                if (!Intent.GetBooleanExtra("IntentKeys.IntentKey1", defaultValue: false))
                {
                    // Skipped when the intent sets IntentKey1 to true.
                    Task.Run((Func<Task>)GetImprivataCredentials);
                }
            }

            // Runs last, so a live view opens on top of the beds screen created above.
            ProcessIntent(Intent);
        }

        protected override void OnStart()
        {
            // The service is started before base.OnStart and stopped after base.OnStop.
            MobilityConnectionService.Instance.Start();
            base.OnStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            MobilityConnectionService.Instance.Stop();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.UserMenu, menu);
            IMenuItem item = menu.FindItem(Resource.Id.wifiIcon);
            menu.FindItem(Resource.Id.logOffMenu).SetTitle(AppResx.LogOff);
            // The icon is chosen only when the menu is built. OnConnectionStatusChanged
            // invalidates the menu so this runs again with the new status.
            if (MobilityConnectionService.Instance.ConnectionStatus == ConnectionStatuses.UserLogOn)
            {
                item.SetIcon(Resource.Drawable.wifi_icon);
            }
            else
            {
                item.SetIcon(Resource.Drawable.wifi_icon_off);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.logOffMenu)
            {
                MobilityConnectionService.Instance.LogOff();
                // Navigates with the default empty error string.
                NavigateToLoginScreen();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ProcessIntent(intent);
        }

        public override void OnBackPressed()
        {
            // Back is tried in order: a handler from the base activity, then the fragment back
            // stack, then a confirmation dialog. base.OnBackPressed runs only from the dialog's
            // positive button.
            if (IsBackButtonHandled())
            {
                return;
            }

            if (SupportFragmentManager.PopBackStackImmediate())
            {
                return;
            }

            SimpleDialogFragmentEx simpleDialogFragmentEx = new SimpleDialogFragmentEx(new SimpleDialogFragmentArgs
            {
                TitleString = AppResx.ApplicationExit,
                MessageString = AppResx.ApplicationExitMessage,
                PositiveButtonString = AppResx.ApplicationOk,
                NegativeButtonString = AppResx.ApplicationCancel
            });
            simpleDialogFragmentEx.SetPositiveHandler(delegate
            {
                base.OnBackPressed();
            });
            simpleDialogFragmentEx.Show(SupportFragmentManager, "SimpleDialogFragmentEx");
        }

        public override bool OnSupportNavigateUp()
        {
            // The toolbar Up arrow follows the same path as the Back key.
            OnBackPressed();
            return true;
        }

        private void OnLockdownResponse(MobileLockdownAccessResponse lockdownResponse)
        {
            RunOnUiThread(delegate
            {
                // A result code of 0 and DEMO_EXPIRED are both ignored. Any other code forces a
                // non-normal logoff and shows the result text on the login screen.
                if (!IsDestroyed && lockdownResponse.Result.ResultCode != 0 && lockdownResponse.Result.ResultCode != MobileResultCodes.DEMO_EXPIRED)
                {
                    CareTouchCommunicationService.Instance.Logoff(isNormalLogOff: false, lockdownResponse.Result.ResultText);
                    NavigateToLoginScreen(lockdownResponse.Result.ResultText);
                }
            });
        }

        private void OnAuthenticationResult(MobileResult authResult)
        {
            RunOnUiThread(delegate
            {
                // Any nonzero authentication result code logs off and returns to the login screen
                // with its text.
                if (!IsDestroyed && authResult.ResultCode != 0)
                {
                    CareTouchCommunicationService.Instance.Logoff(isNormalLogOff: false, authResult.ResultText);
                    NavigateToLoginScreen(authResult.ResultText);
                }
            });
        }

        private void OnConnectionStatusChanged(ConnectionStatuses status)
        {
            // The handler runs on the UI thread whatever thread the status emission arrives on,
            // and it does nothing after destruction.
            RunOnUiThread(delegate
            {
                if (!IsDestroyed)
                {
                    InvalidateOptionsMenu();
                }
            });
        }
    }
}
