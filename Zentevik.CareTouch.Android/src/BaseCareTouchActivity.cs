/*
 * Base activity that sets the resource culture before creation, holds an optional fragment
 * navigation manager and drawer toggle, and decides whether the action bar shows an Up arrow, a
 * drawer indicator or nothing. Subclasses call CreateNavigationMgr and SetDrawerToggle during
 * setup. Both are optional, every use of them is null-checked, and OnDestroy disposes them.
 * Fragments call SetupBackButtonNavigation when their views are created. OnStop also calls it,
 * after clearing the one-shot exit flag kept in the shared ApplicationState.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using AndroidX.AppCompat.App;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform.Android;
using ReactiveUI;
using Zentevik.CareTouch.Android;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Android
{
    public class BaseCareTouchActivity : ActivityEx
    {
        private FragmentNavigationMgr _navigationMgr;
        private ActionBarDrawerToggle _drawerToggle;
        private readonly ApplicationState _appState = ApplicationState.Instance;
        private readonly LocalizationMgr _localizationMgr = LocalizationMgr.Instance;
        
        /// <summary>
        /// Subclasses push drawer state changes into this subject. Outside code sees it only
        /// through NavigationDrawerStateChanged, whose AsObservable wrapper hides OnNext.
        /// </summary>
        protected Subject<NavigationDrawerState> DrawerStateSubject { get; } = new Subject<NavigationDrawerState>();

        protected void CreateNavigationMgr(int contentViewId)
        {
            _navigationMgr = new FragmentNavigationMgr(this, contentViewId);
        }

        protected void SetDrawerToggle(ActionBarDrawerToggle toggle)
        {
            _drawerToggle = toggle;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so that resource strings read during creation, and later,
            // use the culture chosen by LocalizationMgr.
            AppResx.Culture = _localizationMgr.GetCultureInfo();
            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Given that this is started as a "new task" we must apply animations manually when returning to the activity
            if (_navigationMgr != null)
            {
                _navigationMgr.DisplayTransactionAnimations = true;
            }
        }

        protected override void OnStop()
        {
            if (_navigationMgr != null)
            {
                _navigationMgr.DisplayTransactionAnimations = false;
            }

            // The flag is cleared before SetupBackButtonNavigation runs because that method reads
            // it. Otherwise the Up arrow would stay forced on even with an empty back stack.
            if (_appState.ExitActivityOnBackButton)
            {
                _appState.ExitActivityOnBackButton = false;
                this.SetupBackButtonNavigation();
            }

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Null-conditional because subclasses that never called CreateNavigationMgr or
            // SetDrawerToggle leave these fields null.
            _navigationMgr?.Dispose();
            _drawerToggle?.Dispose();
        }

        public FragmentNavigationMgr NavigationMgr
        {
            get { return _navigationMgr; }
        }

        public ActionBarDrawerToggle DrawerToggle
        {
            get { return _drawerToggle; }
        }

        public IObservable<NavigationDrawerState> NavigationDrawerStateChanged
        {
            get { return DrawerStateSubject.AsObservable(); }
        }

        public void SetupBackButtonNavigation( )
        {
            // There are three outcomes. If the back stack has entries or the exit flag is set, the
            // Up arrow shows and the drawer indicator is turned off. Otherwise, a drawer toggle
            // keeps the home button with its drawer indicator. With no toggle, the home button is
            // hidden.
            if (this.SupportFragmentManager.BackStackEntryCount > 0 || _appState.ExitActivityOnBackButton)
            {
                this.SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

                if (DrawerToggle != null)
                {
                    DrawerToggle.DrawerIndicatorEnabled = false;
                }
            }
            else
            {
                if (DrawerToggle != null)
                {
                    this.SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
                    DrawerToggle.DrawerIndicatorEnabled = true;
                }
                else
                {
                    this.SupportActionBar?.SetDisplayHomeAsUpEnabled(false);
                }
            }
        }
    }
}
