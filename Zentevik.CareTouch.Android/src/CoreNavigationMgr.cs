/*
 * Turns navigation requests into Android activity launches from one host activity. Each Display
 * method builds an explicit Intent for a target activity and starts it from that host. Methods
 * that take arguments serialize them to JSON with Newtonsoft and attach the result as a string
 * extra under a fixed key. The receiving activity must read that exact key back. Closing the UI
 * finishes the host activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Zentevik.CareTouch.Business;
using Newtonsoft.Json;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Handles features navigation.
    /// </summary>
    public class CoreNavigationMgr: ICoreNavigationMgr
    {
        private readonly BaseCareTouchActivity _context;

        /// <summary>
        /// The activity serves both as the Intent's context and as the launcher, so every method
        /// depends on it.
        /// </summary>
        public CoreNavigationMgr(BaseCareTouchActivity context)
        {
            _context = context;
        }

        public void CloseApplicationUI()
        {
        // Only the activity passed to the constructor is finished, not others it started.
        _context.Finish();
        }

        public void DisplaySinglePatientViewScreen(SinglePatientViewArguments args, bool isExternallyLaunched = false)
        {
            var spvScreenIntent = new Intent(_context, typeof(CareTouchMainActivity));
            // Only this extra key separates this launch from the event-details launch, which
            // targets the same activity.
            spvScreenIntent.PutExtra("MainNavigationActivity.SpvScreenNavigationArgs", JsonConvert.SerializeObject(args));
            _context.StartActivity(spvScreenIntent);
        }

        public void DisplayLiveViewScreen(LiveDataViewArguments args, bool isExternallyLaunched = false)
        {
            Intent liveViewIntent = new Intent(_context, typeof(MobileCaregiverMainActivity));
            // This key differs from the ones CareTouchMainActivity receives, so the target must
            // look up this exact string.
            liveViewIntent.PutExtra("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(args));
            _context.StartActivity(liveViewIntent);
        }

        public void DisplayEulaScreen()
        {
            var intent = new Intent(_context, typeof(EulaActivity));
            _context.StartActivity(intent);
        }

        public void DisplayConfigurationScreen()
        {
            var intent = new Intent(_context, typeof(ConfigurationActivity));
            _context.StartActivity(intent);
        }

        public void DisplayLoginScreen()
        {
            var loginIntent = new Intent(_context, typeof(UserLoginActivity));
            _context.StartActivity(loginIntent);
        }

        public void DisplayEventDetailsScreen(EventDetailsPopupArguments args)
        {
            var alarmSnippetScreenIntent = new Intent(_context, typeof(CareTouchMainActivity));
            alarmSnippetScreenIntent.PutExtra("MainNavigationActivity.AlarmSnippetScreenNavigationArgs", JsonConvert.SerializeObject(args));
            _context.StartActivity(alarmSnippetScreenIntent);
        }
    }
}
