using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// The login screen's activity: it shows <see cref="UserLoginFragment"/>, and the screens the
    /// login leads to (changing the password) replace it in the same frame.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class UserLoginActivity : BaseCareTouchActivity
    {
        /// <summary>
        /// Sent as true when a new server configuration was loaded while the screen may be open.
        /// </summary>
        private const string RestartActivityKey = "IdentificationActivity.RestartActivityKey";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CreateNavigationMgr(global::Android.Resource.Id.Content);
            // After a recreation the fragment manager restores the login screen itself.
            if (savedInstanceState == null)
            {
                NavigationMgr.DisplayFragment(new UserLoginFragment());
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // The open login screen still holds the old configuration: it starts afresh with the
            // new one.
            if (intent.GetBooleanExtra(RestartActivityKey, false))
            {
                Intent = intent;
                Recreate();
            }
        }
    }
}
