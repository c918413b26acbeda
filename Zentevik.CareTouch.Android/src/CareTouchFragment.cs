/*
 * Fragment base that splits disposables into a view-lifetime group and a fragment-lifetime group,
 * and releases each after a delay so views are not torn down while a transition animation still
 * uses them. OnDestroyView swaps out the view group, parks it inside the fragment group and starts
 * a one-shot timer. When the timer fires, the group is removed on the main thread; OnDestroy does
 * the same for everything. Access to the groups and the timer list goes through _lock because
 * timer callbacks run on thread-pool threads. The file also holds generic activity and fragment
 * bases that bind a BaseViewModel, hand it navigation and alert handling, and forward visibility
 * from OnStart and OnStop.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Views.Animations;
using Plugin.CurrentActivity;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using ReactiveUI;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;
using Zentevik.Platform;
using System.Threading; 

namespace Zentevik.CareTouch.Android
{
    public class CareTouchFragment : FragmentEx
    {
        /// <summary>
        /// Lives as long as the fragment. It also holds each retired view group and each scheduled
        /// main-thread action, so disposing it releases or cancels them.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Replaced by a fresh instance in each OnDestroyView, so views registered after the next
        /// view creation land in a new group.
        /// </summary>
        private CompositeDisposable _viewDisposables = new CompositeDisposable();
        /// <summary>
        /// Keeps each armed timer referenced until it fires, so it cannot be garbage collected
        /// before its callback runs.
        /// </summary>
        private readonly List<System.Threading.Timer> _pendingTimers = new List<System.Threading.Timer>();
        private readonly object _lock = new object();
        protected View CustomHeaderView { get; private set; }
        /// <summary>
        /// Zero until OnCreate sets it to the animation duration plus 1000 ms. For example, a 500
        /// ms duration gives a 1500 ms delay.
        /// </summary>
        private long _disposeDelay = 0;

        /// <summary>
        /// Timer callback for one retired view group. CompositeDisposable.Remove also disposes the
        /// item it removes, so this is where the old views are released, on the main thread.
        /// </summary>
        private void DisposeAllViews(object o)
        {
            var views = (CompositeDisposable)o;
            ReactiveUI.RxApp.MainThreadScheduler.Schedule(() =>
            {
                lock (_lock)
                {
                    _disposables.Remove(views);
                }
            }).DisposeWith(_disposables);
        }

        private void DisposeAllDisposables(object o)
        {
            // Timer callback from OnDestroy. It clears both groups on the main thread; Clear
            // disposes their contents but leaves the composites usable.
            ReactiveUI.RxApp.MainThreadScheduler.Schedule(() => DisposeObjects(true)).DisposeWith(_disposables);
        }

        private void StartDisposeTimer(TimerCallback callback, object state)
        {
            System.Threading.Timer timer = null;
            // Created with an infinite due time so it cannot fire before it is listed in
            // _pendingTimers and the closure's timer variable is assigned. Change then arms it
            // once for _disposeDelay.
            timer = new System.Threading.Timer(o =>
            {
                lock (_lock)
                {
                    _pendingTimers.Remove(timer);
                }
                timer.Dispose();
                callback(o);
            }, state, Timeout.Infinite, Timeout.Infinite);
            lock (_lock)
            {
                _pendingTimers.Add(timer);
            }
            timer.Change(_disposeDelay, Timeout.Infinite);
        }

        /// <summary>
        /// With disposeAll false, only the current view group is emptied. With true, everything in
        /// the fragment group goes too, including retired view groups still waiting for their
        /// timers.
        /// </summary>
        private void DisposeObjects(bool disposeAll)
        {
            lock (_lock)
            {
                _viewDisposables.Clear();

                if (disposeAll)
                    _disposables.Clear();
            }
        }

        /// <summary>
        /// Adds the header to the activity's toolbar, filling it, and hides the title.
        /// OnDestroyView reverses both and queues the header for delayed disposal. The activity
        /// layout must contain the toolbar id.
        /// </summary>
        protected void SetCustomHeaderView(View headerView)
        {
            CustomHeaderView = headerView;
            AndroidX.AppCompat.Widget.Toolbar toolbarView = BaseActivity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            var headerLayoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            toolbarView.AddView(CustomHeaderView, headerLayoutParams);
            BaseActivity.SupportActionBar.SetDisplayShowTitleEnabled(false);
        }

        /// <summary>
        /// Both this overload and DisposeWithViews register items with the view-lifetime group,
        /// which is released after OnDestroyView's delay.
        /// </summary>
        protected void Dispose(IEnumerable<View> viewDisposables)
        {
            lock (_lock)
            {
                _viewDisposables.AddAll(viewDisposables);
            }
        }

        protected void DisposeWithViews(IEnumerable<IDisposable> viewDisposables)
        {
            lock (_lock)
            {
                _viewDisposables.AddAll(viewDisposables);
            }
        }

        /// <summary>
        /// A View argument selects this overload over Dispose(IDisposable), so a single view goes
        /// to the view-lifetime group rather than the fragment group.
        /// </summary>
        protected void Dispose(View viewDisposable)
        {
            lock (_lock)
            {
                _viewDisposables.Add(viewDisposable);
            }
        }

        /// <summary>
        /// Fragment-lifetime group, released by OnDestroy's delayed clear or when the fragment
        /// itself is disposed.
        /// </summary>
        protected void Dispose(IDisposable disposable)
        {
            lock (_lock)
            {
                _disposables.Add(disposable);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The fragment group's IsDisposed state acts as the guard, so a second Dispose call
            // only reaches the early return.
            if (_disposables.IsDisposed)
                return;

            if (disposing)
            {
                _viewDisposables.Dispose();
                _disposables.Dispose();
            }

            base.Dispose(disposing);
        }

        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
            // When this fragment exits because its parent is being removed, it gets a 1-to-1 alpha
            // animation lasting the default duration. This keeps it visible while the parent
            // animates out instead of vanishing at once.
            if (!enter)
            {
                if (ParentFragment != null)
                {
                    if (ParentFragment.IsRemoving)
                    {
                        var animation = new AlphaAnimation(1f, 1f);
                        animation.Duration = ((CareTouchApplication)Activity.Application).DefaultFragmentAnimationDuration;
                        return animation;
                    }
                }
            }

            return base.OnCreateAnimation(transit, enter, nextAnim);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Runs before base so the action bar's Up or drawer state matches the back stack each
            // time this fragment gets a view.
            BaseActivity.SetupBackButtonNavigation();
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _disposeDelay = ((CareTouchApplication)Activity.Application).DefaultFragmentAnimationDuration + 1000;
        }

        public override void OnStart( )
        {
            base.OnStart();

            // Fragments that set RequiresPatientMonitoringConnection keep the connection service
            // running only between OnStart and OnStop.
            if (RequiresPatientMonitoringConnection)
            {
                MobilityConnectionService.Instance.Start();
            }
        }

        public override void OnStop( )
        {
            if (RequiresPatientMonitoringConnection)
            {
                MobilityConnectionService.Instance.Stop();
            }

            base.OnStop();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (CustomHeaderView != null)
            {
                AndroidX.AppCompat.Widget.Toolbar toolbarView = BaseActivity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                toolbarView.RemoveView(CustomHeaderView);
                BaseActivity.SupportActionBar.SetDisplayShowTitleEnabled(true);
                Dispose(CustomHeaderView);
            }
            
            // If we dispose the views immediately then we can get a null reference exception during animations.
            // Instead we dispose them after a delay
            CompositeDisposable views;
            // The swap happens under the lock so a registration from another thread goes wholly
            // into either the old group or the new one.
            lock (_lock)
            {
                views = _viewDisposables;
                _viewDisposables = new CompositeDisposable();
                _disposables.Add(views);
            }
            StartDisposeTimer(DisposeAllViews, views);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // If we dispose the deisposables immediately then we can get a null reference exception during animations.
            // Instead we dispose them after a delay
            StartDisposeTimer(DisposeAllDisposables, null);
        }

        public BaseCareTouchActivity BaseActivity
        {
            // Throws InvalidCastException if the hosting activity is not a BaseCareTouchActivity.
            // It returns null while the fragment is detached.
            get { return (BaseCareTouchActivity)this.Activity; }
        }

        public bool RequiresPatientMonitoringConnection { get; protected set; }

        public View InflateWithLightTheme(int resource, ViewGroup root)
        {
            // Wraps the activity in the light overlay theme and inflates with attachToRoot false.
            // Root only supplies layout parameters, and the caller adds the view.
            var lightThemeContext = new ContextThemeWrapper(Activity, Resource.Style.CareTouchAppTheme_EventsLightThemeOverlay);
            return LayoutInflater.CloneInContext(lightThemeContext).Inflate(resource, root, false);
        }
    }

    /// <summary>
    /// Activity base bound to a view model. Setting ViewModel hands it this activity's navigation
    /// manager and an alert handler, and OnStart and OnStop report visibility to it. ViewModel must
    /// be set before OnStart and after CreateNavigationMgr, or the view model receives a null
    /// manager.
    /// </summary>
    public abstract class BaseCareTouchActivityReactive<TViewModel> : BaseCareTouchActivity, IViewFor<TViewModel> where TViewModel : BaseViewModel
    {
        private TViewModel _viewModel;

        protected override void OnStart( )
        {
            base.OnStart();
            ViewModel.OnViewVisibleBase();
        }

        protected override void OnStop( )
        {
            // Hidden is reported before base.OnStop, mirroring OnStart, where visible follows
            // base.OnStart.
            ViewModel.OnViewHiddenBase();
            base.OnStop();
        }

        public TViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // The value must not be null, because the setter dereferences it at once.
                _viewModel = value;
                _viewModel.NavigationMgr = this.NavigationMgr;
                _viewModel.AlertHandler = new AlertHandler(this);
            }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // The non-generic setter casts, so a view model of another type throws
            // InvalidCastException.
            set { ViewModel = (TViewModel)value; }
        }
    }

    public abstract class CareTouchFragmentReactive<TViewModel> : CareTouchFragment, IViewFor<TViewModel> where TViewModel : BaseViewModel
    {
        private TViewModel _viewModel;

        public override void OnStart( )
        {
            base.OnStart();
            // ViewModel must already be assigned when the fragment starts, because it is
            // dereferenced here.
            ViewModel.OnViewVisibleBase();
        }

        public override void OnStop( )
        {
            ViewModel.OnViewHiddenBase();
            base.OnStop();
        }

        public TViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // Reads the navigation manager from the hosting activity, so assign the view model
                // only while attached to a BaseCareTouchActivity.
                _viewModel.NavigationMgr = this.BaseActivity.NavigationMgr;
                _viewModel.AlertHandler = new AlertHandler(this.Activity); ;
            }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (TViewModel)value; }
        }
    }
}
