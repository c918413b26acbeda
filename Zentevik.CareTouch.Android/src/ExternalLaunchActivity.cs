/*
 * Receives VIEW intents for the custom URI scheme on its two hosts and passes the intent's data
 * string to ApplicationExternalLaunchMgr, then closes itself when the manager reports the request
 * as handled.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// SingleInstance with its own task affinity, NoHistory and AutoRemoveFromRecents keep this
    /// entry point apart from the app's main task and out of recents.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleInstance, TaskAffinity = "com.zentevik.careassist.ExternalLaunch", Theme = "@style/CareEventThemeSplash", NoHistory = true, AutoRemoveFromRecents = true, Exported = true)]
    [IntentFilter(actions: new[] { "android.intent.action.VIEW" }, DataScheme = "zentevikcareassist", DataHosts = new[] { "patientwindow", "alarmsnippet" }, Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" })]
    public class ExternalLaunchActivity : BaseCareTouchActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The manager gets an alert handler and navigation manager bound to this activity and
            // is disposed when the using block ends.
            using (var externalLaunchMgr = new ApplicationExternalLaunchMgr(new AlertHandler(this), new CoreNavigationMgr(this)))
            {
                // When HandleUriRequest returns false, this method does not call Finish.
                if (externalLaunchMgr.HandleUriRequest(Intent.DataString))
                {
                    Finish();
                }
            }
        }
    }

}
