/*
 * Shows one bed sector as a tile. It inflates the location assignment layout, keeps the child
 * views in a view holder, and binds them one way to a BedSectorViewModel that it creates itself.
 * The roles, status and numerics views appear or vanish with flags on the view model, and active
 * alarms turn the tile's background yellow. After construction, SetBedSubscriber passes one bed
 * subscriber to the view model, the alarm banner and the numerics view. Every binding goes into
 * one CompositeDisposable, and all of them are released together on Dispose.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;
using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// View for <see cref="BedSectorViewModel"/>.
    /// </summary>
    public class BedSectorView : FrameLayout, IViewFor<BedSectorViewModel>
    {
        /// <summary>
        /// Holds the child views found during Initialize. Later bindings and SetBedSubscriber reach
        /// them only through it, and it is disposed with the view.
        /// </summary>
        private readonly LocationAssignmentsViewHolder _viewHolder = new LocationAssignmentsViewHolder();
        /// <summary>
        /// Recycled view pool shared with the numerics lists of other sectors. It stays null when
        /// the first or third constructor is used.
        /// </summary>
        private readonly RecyclerView.RecycledViewPool? _sharedViewPool;
        /// <summary>
        /// Collects every binding and subscription made in Initialize. Its disposed state also
        /// marks this view as already disposed.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public BedSectorView(Context context) : base(context)
        {
            Initialize(context);
        }

        public BedSectorView(Context context, BedSectorDisplayType initialDisplayType, RecyclerView.RecycledViewPool? sharedPool) : base(context)
        {
            // Must be stored before Initialize runs, because Initialize reads it to attach the
            // pool to the numerics view.
            _sharedViewPool = sharedPool;
            Initialize(context, initialDisplayType);
        }

        public BedSectorView(Context context, IAttributeSet? attrs) : base(context, attrs)
        {
            Initialize(context);
        }
        private void Initialize(Context context, BedSectorDisplayType initialDisplayType = BedSectorDisplayType.Subscribed)
        {
            ViewModel = new BedSectorViewModel(initialDisplayType);
            // The context must be a BaseCareTouchActivity; any other context throws
            // InvalidCastException here.
            ViewModel.NavigationMgr = ((BaseCareTouchActivity) context).NavigationMgr;
            // Inflating with this view as root attaches the layout, so the FindViewById calls
            // below can find its children.
            LayoutInflater.FromContext(context).Inflate(Resource.Layout.location_assignment, this);
            _viewHolder.LocationAssignmentsLayout = FindViewById<LinearLayout>(Resource.Id.locationAssignmentsLayout)!;
            _viewHolder.PatientNameView = FindViewById<TextView>(Resource.Id.patientNameTextView)!;
            _viewHolder.RolesView = FindViewById<TextView>(Resource.Id.rolesTextView)!;
            _viewHolder.LiveNumericsView = FindViewById<MultiPhysioNumericsView>(Resource.Id.liveNumericsView)!;
            _viewHolder.AlarmBannerLayout = FindViewById<AlarmBannerLayout>(Resource.Id.alarmBannerLayout)!;
            _viewHolder.StatusTextView = FindViewById<TextView>(Resource.Id.statusCommunicatingTextView)!;
            if (_sharedViewPool != null)
            {
                _viewHolder.LiveNumericsView.SetRecycledViewPool(_sharedViewPool);
            }

            // False maps to Gone rather than Invisible, so a hidden roles, status or numerics view
            // gives up its space in the layout.
            this.OneWayBind(ViewModel, vm => vm.IsCaregiverRolesVisible,
                view => view._viewHolder.RolesView.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(_disposables);

            this.OneWayBind(ViewModel, vm => vm.IsStatusTextVisible,
                view => view._viewHolder.StatusTextView.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(_disposables);

            this.OneWayBind(ViewModel, vm => vm.AreNumericsVisible,
                view => view._viewHolder.LiveNumericsView.Visibility,
                value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(_disposables);

            this.OneWayBind(ViewModel, vm => vm.StatusTextString,
                view => view._viewHolder.StatusTextView.Text).DisposeWith(_disposables);

            this.OneWayBind(ViewModel, vm => vm.CaregiverRoles,
                view => view._viewHolder.RolesView.Text).DisposeWith(_disposables);

            // The patient text is passed through Utils.FromHtml and set as TextFormatted, so it
            // may carry markup.
            this.OneWayBind(ViewModel, vm => vm.PatientInfoString,
                view => view._viewHolder.PatientNameView.TextFormatted,
                value => Utils.FromHtml(value)).DisposeWith(_disposables);

            // For example, HasActiveAlarms true sets alarm_yellow, and false sets the background
            // colour again.
            this.WhenAnyValue(x => x.ViewModel.HasActiveAlarms)
                .Subscribe(hasAlarms =>
                {
                    var color = hasAlarms ? Resource.Color.alarm_yellow : Resource.Color.background;
                    _viewHolder.LocationAssignmentsLayout.SetBackgroundResource(color);
                }).DisposeWith(_disposables);

            // Tapping anywhere on the assignments layout runs the view model's click command.
            this.BindCommand(ViewModel, vm => vm.BedSectorClickedCommand, view => view._viewHolder.LocationAssignmentsLayout).DisposeWith(_disposables);
        }

        public void SetBedSubscriber(SingleBedSubscriber bedSubscriber)
        {
            ViewModel.SetBedSubscriber(bedSubscriber);
            _viewHolder.AlarmBannerLayout.SetBedSubscriber(bedSubscriber);
            _viewHolder.LiveNumericsView.SetBedSubscriber(bedSubscriber);
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns at once, because the first call has already disposed
            // the composite.
            if (_disposables.IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                _disposables.Dispose();
                _viewHolder.Dispose();
                ViewModel.Dispose();
            }
            base.Dispose(disposing);
        }

        public BedSectorViewModel ViewModel { get; set; }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException.
            set => ViewModel = (BedSectorViewModel)value!;
        }
    }
}
