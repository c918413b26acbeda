/*
 * Shows one bed's most urgent alert as a tappable banner and keeps it current. SetBedSubscriber
 * sets up two reactive subscriptions on the bed subscriber: one feeds ShowAlert and one drives the
 * loading spinner. Both are moved to the main thread because they touch views. The banner stays
 * hidden until an alert arrives with a non-zero count, and it hides again when the count drops to
 * zero or the bed is cleared. A tap opens an AlertsDialogFragment for the same subscriber, so the
 * banner and the dialog read one source. Dispose drops the subscriptions, the click handler and
 * the view references.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Zentevik.CareTouch.Business;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform.Android;
using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Banner with the highest priority alert of a bed. Tapping it opens the list of all the bed's
    /// alerts; on the live data screen that list can also acknowledge them.
    /// </summary>
    public class AlarmBannerLayout : FrameLayout
    {
        /// <summary>
        /// Holds the inflated child views; it is filled once in Initialize and disposed with the
        /// banner.
        /// </summary>
        private readonly MobileAlertsViewHolder _viewHolder = new MobileAlertsViewHolder();
        /// <summary>
        /// One instance is passed to every AlertItemViewModel this banner builds.
        /// </summary>
        private readonly AlertService _alertService = new AlertService();
        /// <summary>
        /// Assigning a new disposable disposes the previous one, so switching beds ends the old
        /// bed's subscriptions.
        /// </summary>
        private readonly SerialDisposable _subscriberDisposable = new SerialDisposable();
        /// <summary>
        /// Kept for the click handler; while it is null, taps do nothing.
        /// </summary>
        private SingleBedSubscriber _bedSubscriber;

        public AlarmBannerLayout(Context context) : base(context)
        {
            Initialize(context);
        }

        public AlarmBannerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            // Inflates into this view itself, so the FindViewById calls below search the banner's
            // own children.
            LayoutInflater.FromContext(context).Inflate(Resource.Layout.LayoutAlarmBanner, this);
            _viewHolder.MainLayout = FindViewById<FrameLayout>(Resource.Id.parent_layout);
            _viewHolder.LoadingIndicator = FindViewById<ProgressBar>(Resource.Id.loading_progress_bar);
            _viewHolder.AlertLinearLayout = FindViewById<LinearLayout>(Resource.Id.alert_linear_layout);
            _viewHolder.IconAndAlarmLayout = FindViewById<LinearLayout>(Resource.Id.buttonLayout);
            _viewHolder.AlertIcon = FindViewById<ImageView>(Resource.Id.alert_icon_image_view);
            _viewHolder.DropdownImageView = FindViewById<ImageView>(Resource.Id.alert_dropdown_image_view);
            _viewHolder.AlertTextTextView = FindViewById<TextView>(Resource.Id.alert_message_text_view);
            _viewHolder.AlertTimeTextView = FindViewById<TextView>(Resource.Id.alert_time_text_view);

            _viewHolder.AlertLinearLayout.Click += OnBannerClicked;
            // Nothing is shown until a bed with alerts is set.
            _viewHolder.MainLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Set on the live data screen: the alerts list opened from there offers to acknowledge.
        /// </summary>
        public bool IsLiveDataScreen { get; set; }

        public void SetBedSubscriber(SingleBedSubscriber bedSubscriber)
        {
            _bedSubscriber = bedSubscriber;
            // A null bed hides the banner and, by clearing the serial disposable, stops both
            // subscriptions of the previous bed.
            if (bedSubscriber == null)
            {
                _subscriberDisposable.Disposable = null;
                _viewHolder.MainLayout.Visibility = ViewStates.Gone;
                return;
            }

            var subscriptions = new CompositeDisposable();
            // Combines the two values so a stale alert is never shown: with AlertsCount 0 the
            // result is null whatever HighestPriorityAlert holds, and ShowAlert then hides the
            // banner. WhenAnyValue emits the current values at once, so the banner is filled right
            // after this call.
            bedSubscriber.WhenAnyValue(x => x.HighestPriorityAlert, x => x.AlertsCount, (alert, count) => count > 0 ? alert : null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ShowAlert)
                .DisposeWith(subscriptions);
            bedSubscriber.WhenAnyValue(x => x.IsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isLoading => _viewHolder.LoadingIndicator.SetIsVisible(isLoading))
                .DisposeWith(subscriptions);
            // The previous bed's subscriptions stay alive until this assignment disposes them.
            _subscriberDisposable.Disposable = subscriptions;
        }

        private void ShowAlert(MobileAlert alert)
        {
            // Null comes from the combined stream when the bed has no alerts.
            if (alert == null)
            {
                _viewHolder.MainLayout.Visibility = ViewStates.Gone;
                return;
            }

            // The same colours, texts and icon as the alert's row in the alerts list.
            var alertInfo = new AlertItemViewModel(alert, _alertService, LocalizationMgr.Instance);
            _viewHolder.AlertLinearLayout.SetBackgroundColor(alertInfo.LayoutBackgroundColor.GetAndroidColor());
            _viewHolder.AlertTextTextView.SetTextColor(alertInfo.TextColor.GetAndroidColor());
            _viewHolder.AlertTimeTextView.SetTextColor(alertInfo.TextColor.GetAndroidColor());
            _viewHolder.AlertTextTextView.Text = alertInfo.AlertTextString;
            _viewHolder.AlertTimeTextView.Text = alertInfo.AlertTimeString;
            // The time label is hidden when the alert has no time text, so the message stands
            // alone.
            _viewHolder.AlertTimeTextView.SetIsVisible(!string.IsNullOrEmpty(alertInfo.AlertTimeString));
            _viewHolder.AlertIcon.SetIsVisible(alertInfo.Icon != AlertStateIconType.None, ViewStates.Invisible);
            _viewHolder.AlertIcon.SetColorFilter(alertInfo.IsWhiteIcon ? Color.White : Color.Black);
            _viewHolder.AlertIcon.SetImageResource(ResourceHelper.GetAlertStateIconResource(alertInfo.Icon));
            _viewHolder.MainLayout.Visibility = ViewStates.Visible;
        }

        private void OnBannerClicked(object sender, EventArgs args)
        {
            // The dialog needs a FragmentActivity's fragment manager; a tap while no bed is set,
            // or while the host is another kind of activity, is ignored.
            var activity = Context.GetHostActivity() as FragmentActivity;
            if (_bedSubscriber == null || activity == null)
            {
                return;
            }

            // The dialog gets the same subscriber, so it lists the alerts of the bed this banner
            // shows.
            var alertsDialog = new AlertsDialogFragment(activity, _bedSubscriber, IsLiveDataScreen);
            alertsDialog.Show(activity.SupportFragmentManager, nameof(AlertsDialogFragment));
        }

        protected override void Dispose(bool disposing)
        {
            // IsDisposed on the serial disposable shows that cleanup already ran, so a second
            // Dispose does not unhook the handler or dispose the views twice.
            if (disposing && !_subscriberDisposable.IsDisposed)
            {
                _subscriberDisposable.Dispose();
                _viewHolder.AlertLinearLayout.Click -= OnBannerClicked;
                _viewHolder.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
