/*
 * Hosts the settings screen: on creation it sets the title, turns on the up arrow and places a
 * SettingsFragment in the content container. The up arrow is handled exactly like the back button.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;



using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;

using Zentevik.CareTouch.InfoObjects;

using CareEvent.EventCommunication.Model;

using Convert = System.Convert;
using File = System.IO.File;

using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Rotation, keyboard and screen size changes are listed so Android does not recreate the
    /// activity for them and OnCreate does not replace the fragment again; SingleTask keeps a
    /// single instance in its task.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
        LaunchMode = LaunchMode.SingleTask)]
    public class SettingsActivity : BaseCareTouchActivity
    {
        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Change title and display home indicator
            SupportActionBar.Title = AppResx.SettingsScreenTitle;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Load settings fragment
            SupportFragmentManager.BeginTransaction()
                                  .Replace(global::Android.Resource.Id.Content, new SettingsFragment())
                                  .Commit();
        }

        /// <summary>
        /// Returning true reports the up navigation as handled after it has been turned into a back
        /// press.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            OnBackPressed();

            return true;
        }
    }
}
