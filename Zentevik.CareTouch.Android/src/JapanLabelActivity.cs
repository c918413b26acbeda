/*
 * Shows a fixed layout in a fragment, hosted by an activity that titles the action bar and makes
 * the Up button behave like Back.
 */
using Android.App;
using Android.OS;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class JapanLabelFragment : FragmentEx
    {
        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with a null parent, so the container does not supply layout parameters for
            // the root element.
            return inflater.Inflate(Resource.Layout.fragment_japanlabel, null);
        }
    }

    /// <summary>
    /// The listed configuration changes are handled by the activity itself instead of recreating
    /// it, so rotating the screen does not rebuild the fragment.
    /// </summary>
    [Activity(LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask,
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.Orientation |
                               global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class JapanLabelActivity : BaseCareTouchActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The title is a fixed literal here, not a resource lookup.
            SupportActionBar.Title = "法定表示ラベル";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Each call replaces whatever fragment currently sits in the window's content
            // container.
            SupportFragmentManager.BeginTransaction()
                .Replace(global::Android.Resource.Id.Content, new JapanLabelFragment())
                .Commit();
        }

        public override bool OnSupportNavigateUp()
        {
            // Up navigation is routed through back handling, and returning true marks it as
            // consumed.
            OnBackPressed();
            return true;
        }
    }
}
