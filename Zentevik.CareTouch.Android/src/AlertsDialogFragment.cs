/*
 * Shows a dialog listing the current mobile alerts for one bed subscriber, driven by an
 * AlertsDialogViewModel. The fragment constructor builds the view model and then the list adapter,
 * which subscribes to CurrentAlerts and submits each new list, wrapped in JavaWrapper, to a
 * RecyclerView ListAdapter that diffs rows by alert Id and IsEqual. Binding a row asks the view
 * model for that alert's colors, text and icon, and hooks the row layout to run GetAlarmSnippet
 * with the alert's Id. OnCreateDialog binds the acknowledge button, progress bar and title to the
 * view model and opens an EventDetailsFragment whenever the view model emits event details. The
 * adapter subscription and the dialog bindings are registered with the view model's Disposables,
 * so disposing the view model in OnDestroy ends them; pausing always dismisses the dialog.
 */
#region Using Directives and File Description

using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform.Android;

using ReactiveUI;
using ReactiveUI.AndroidX;

using Android.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;

#endregion

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    ///     Callback to help the Alert list adapter determine if an alert item differs between two lists.
    /// </summary>
    public class MobileAlertDiffCallback : DiffUtil.ItemCallback
    {
        /// <summary>
        ///     Determines if the contents of items in the given lists are the same.
        /// </summary>
        public override bool AreContentsTheSame(Java.Lang.Object p0, Java.Lang.Object p1)
        {
            // Both items are expected to be JavaWrapper<MobileAlert>, since UpdateList only
            // submits lists of that wrapper.
            var oldValue = p0 as JavaWrapper<MobileAlert>;
            var newValue = p1 as JavaWrapper<MobileAlert>;
            // DiffUtil calls this only for pairs that AreItemsTheSame matched; a false result
            // makes the row rebind in place.
            return oldValue.Value.IsEqual(newValue.Value);
        }

        /// <summary>
        ///     Determines if the items in the given lists are the same.
        /// </summary>
        public override bool AreItemsTheSame(Java.Lang.Object p0, Java.Lang.Object p1)
        {
            var oldValue = p0 as JavaWrapper<MobileAlert>;
            var newValue = p1 as JavaWrapper<MobileAlert>;
            // Identity is the alert Id alone, so an alert whose other fields change keeps its row
            // and is rebound rather than removed and reinserted.
            return oldValue.Value.Id == newValue.Value.Id;
        }
    }

    /// <summary>
    ///     Adapter for the list of Mobile Alerts.
    /// </summary>
    /// 
    public class AlertListAdapter : ListAdapter
    {
        /// <summary>
        /// Cleared in Dispose; _viewHolders keeps every holder ever created so Dispose can dispose
        /// each of them.
        /// </summary>
        private LayoutInflater _inflater;
        private AlertsDialogViewModel _viewModel;
        private readonly List<GenericRecyclerViewHolder> _viewHolders = new List<GenericRecyclerViewHolder>();
        /// <summary>
        /// The most recent list from the view model; OnBindViewHolder reads rows from it by
        /// position instead of from the ListAdapter's own current list.
        /// </summary>
        private MobileAlertList _mobileAlerts;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="viewModel">
        ///     The ViewModel to be used for populating items in the list.
        /// </param>
        public AlertListAdapter(Activity activity, AlertsDialogViewModel viewModel) : base(new MobileAlertDiffCallback())
        {
            // GetDimension returns pixels, which is why the text size is later applied with
            // ComplexUnitType.Px.
            _textSize = activity.Resources.GetDimension(Resource.Dimension.alerts_list_item_text_size);
            _layoutHeight = activity.Resources.GetDimension(Resource.Dimension.alerts_list_item_height);
            _inflater = (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);
            _viewModel = viewModel;

            // WhenAnyValue emits the current CurrentAlerts at once and again on every change; the
            // subscription ends when the view model's Disposables are disposed.
            _viewModel
                .WhenAnyValue(x => x.CurrentAlerts)
                .Subscribe(x => UpdateList(x))
                .DisposeWith(_viewModel.Disposables);
        }

        /// <summary>
        /// Updates the list of alerts to display to the most recent one.
        /// </summary>
        /// <param name="alerts">
        /// The new list of alerts.
        /// </param>
        private void UpdateList(MobileAlertList alerts)
        {
            _mobileAlerts = alerts;

            // ListAdapter holds Java objects, so each alert is wrapped; SubmitList diffs against
            // the previous list and may update the displayed rows after _mobileAlerts has already
            // changed.
            var javaSyncedAlerts = alerts.Select(alert => new JavaWrapper<MobileAlert>(alert)).ToList();
            SubmitList(javaSyncedAlerts);
        }

        /// <summary>
        /// The size in pixels that the text should be 
        /// </summary>
        private readonly float _textSize;
        private readonly float _layoutHeight;
        /// <summary>
        /// Guards Dispose so the inflater, view model and holders are released once even if Dispose
        /// is called more than once or from several threads.
        /// </summary>
        private readonly object _lock = new object();
        private bool _isDisposed;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    _inflater = null;
                    _viewModel = null;
                    foreach (var holder in _viewHolders)
                    {
                        holder.Dispose();
                    }

                    _isDisposed = true;
                }
            }

            // Runs on every call, including repeats, after the one-time cleanup.
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Returns information about a Mobile Alert for a view holder to display.
        /// </summary>
        public override RecyclerView.ViewHolder? OnCreateViewHolder(ViewGroup? parent, int viewType)
        {
            // Inflated without a parent, so the layout's root parameters are not applied; the row
            // height is set explicitly below instead.
            var genericViewHolder = new GenericRecyclerViewHolder(_inflater.Inflate(Resource.Layout.listview_specific_alert_item, null));
            // Every id added here is later fetched through GetView, either below or in
            // OnBindViewHolder.
            genericViewHolder.AddView(Resource.Id.parent_layout);
            genericViewHolder.AddView(Resource.Id.alert_linear_layout);
            genericViewHolder.AddView(Resource.Id.alert_dropdown_image_view);
            genericViewHolder.AddView(Resource.Id.alert_icon_image_view);
            genericViewHolder.AddView(Resource.Id.alert_message_text_view);
            genericViewHolder.AddView(Resource.Id.alert_time_text_view);
            genericViewHolder.AddView(Resource.Id.alert_image_view);
            genericViewHolder.AddView(Resource.Id.silence_image_view);

            // Rows fill the width and take the alerts_list_item_height dimension, converted from
            // float pixels to int.
            genericViewHolder.GetView<FrameLayout>(Resource.Id.parent_layout).LayoutParameters = new AbsListView.LayoutParams(
                AbsListView.LayoutParams.MatchParent, (int)_layoutHeight);

            var alertMessageTextView = genericViewHolder.GetView<TextView>(Resource.Id.alert_message_text_view);
            alertMessageTextView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            // 4 dp of left padding, converted to pixels for the current screen density.
            alertMessageTextView.SetPadding((int)4f.GetPixelsFromDp(), 0, 0, 0);
            alertMessageTextView.SetTextSize(ComplexUnitType.Px, _textSize);

            // Kept only so Dispose can dispose the holder later; the list is never pruned.
            _viewHolders.Add(genericViewHolder);

            return genericViewHolder;
        }
        
        /// <summary>
        /// Reads the alert at the position from _mobileAlerts, asks the view model for its display
        /// info, and applies background and text colors, texts, visibility, icon tint and image,
        /// then hooks the row layout to the snippet command.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            //Handle the observable list binding crash that sometimes occurs where the list with items is created
            //after the recyclerview.
            if (position >= _mobileAlerts.Count)
            {
                // The holder is left unchanged when the position is beyond the latest list.
                return;
            }

            var viewHolder = holder as GenericRecyclerViewHolder;
            var alert = _mobileAlerts[position];

            var layout = viewHolder.GetView<LinearLayout>(Resource.Id.alert_linear_layout);
            var alertText = viewHolder.GetView<TextView>(Resource.Id.alert_message_text_view);
            var timeText = viewHolder.GetView<TextView>(Resource.Id.alert_time_text_view);
            var alertIcon = viewHolder.GetView<ImageView>(Resource.Id.alert_image_view);

            // All color, text and icon choices for the row come from this per-alert view model.
            var alertInfo = _viewModel.CreateAlertViewModel(alert);

            layout.SetBackgroundColor(alertInfo.LayoutBackgroundColor.GetAndroidColor());
            alertText.SetTextColor(alertInfo.TextColor.GetAndroidColor());
            timeText.SetTextColor(alertInfo.TextColor.GetAndroidColor());

            timeText.Text = alertInfo.AlertTimeString;
            alertText.Text = alertInfo.AlertTextString;

            // The time text shows only when the alert text is non-empty; Gone removes it from the
            // layout rather than leaving a gap.
            timeText.SetIsVisible(!string.IsNullOrEmpty(alertInfo.AlertTextString), ViewStates.Gone);
            // Invisible keeps the icon's space when there is no icon, so row contents stay
            // aligned.
            alertIcon.SetIsVisible(alertInfo.Icon != AlertStateIconType.None, ViewStates.Invisible);

            // The icon is tinted white or black per alert, overriding the drawable's own colors.
            if (alertInfo.IsWhiteIcon)
            {
                alertIcon.SetColorFilter(Color.White);
            }
            else
            {
                alertIcon.SetColorFilter(Color.Black);
            }

            // The resource is set even for None, while the view stays invisible.
            var alertIconToUse = ResourceHelper.GetAlertStateIconResource(alertInfo.Icon);
            alertIcon.SetImageResource(alertIconToUse);

            // ReactiveCommand.Execute returns a cold observable, so the empty Subscribe is what
            // actually runs GetAlarmSnippet for this alert's Id.
            viewHolder.RotateEventHandler(Resource.Id.parent_layout, (sender, args) => _viewModel.GetAlarmSnippet.Execute(alert.Id).Subscribe());
        }
    }

    /// <summary>
    /// Holds references to the views of one alert row through plain get/set properties, and
    /// disposes them all together.
    /// </summary>
    public class MobileAlertsViewHolder : Java.Lang.Object
    {
        private FrameLayout _mainLayout;
        private ProgressBar _loadingIndicator;
        private LinearLayout _alertLinearLayout;
        private LinearLayout _silenceAndAlarmLayout;
        private ImageView _alertIcon;
        private ImageView _dropdownImageView;
        private TextView _alertTextTextView;
        private TextView _alertTimeTextView;
        private bool _isDisposed;

        /// <summary>
        /// The flag makes the views get disposed once, however many times Dispose runs;
        /// base.Dispose is still called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _alertLinearLayout.Dispose();
                _silenceAndAlarmLayout.Dispose();
                _alertIcon.Dispose();
                _dropdownImageView.Dispose();
                _alertTextTextView.Dispose();
                _alertTimeTextView.Dispose();
                _loadingIndicator.Dispose();
                _mainLayout.Dispose();
                _isDisposed = true;
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// A layout containing all alert items.
        /// </summary>
        public LinearLayout AlertLinearLayout
        {
            get => _alertLinearLayout;
            set => _alertLinearLayout = value;
        }

        /// <summary>
        /// Contains the silence and expand buttons.
        /// </summary>
        public LinearLayout IconAndAlarmLayout
        {
            get => _silenceAndAlarmLayout;
            set => _silenceAndAlarmLayout = value;
        }

        /// <summary>
        /// The icon image view
        /// </summary>
        public ImageView AlertIcon
        {
            get => _alertIcon;
            set => _alertIcon = value;
        }

        /// <summary>
        /// The dropdown button.
        /// </summary>
        public ImageView DropdownImageView
        {
            get => _dropdownImageView;
            set => _dropdownImageView = value;
        }

        /// <summary>
        /// The text of the alert.
        /// </summary>
        public TextView AlertTextTextView
        {
            get => _alertTextTextView;
            set => _alertTextTextView = value;
        }

        /// <summary>
        ///     The time when the alert began.
        /// </summary>
        public TextView AlertTimeTextView
        {
            get => _alertTimeTextView;
            set => _alertTimeTextView = value;
        }

        /// <summary>
        /// The full layout encompassing all other view elements.
        /// </summary>
        public FrameLayout MainLayout
        {
            get => _mainLayout;
            set => _mainLayout = value;
        }

        /// <summary>
        /// The loading indicator while the alert is loading.
        /// </summary>
        public ProgressBar LoadingIndicator
        {
            get => _loadingIndicator;
            set => _loadingIndicator = value;
        }
    }

    /// <summary>
    ///     The fragment used for Alerts.
    /// </summary>
    public class AlertsDialogFragment : ReactiveDialogFragment<AlertsDialogViewModel>
    {
        /// <summary>
        /// View references set in OnCreateDialog and released in OnDestroy; _adapter is created in
        /// the constructor.
        /// </summary>
        private AlertListAdapter _adapter;
        private RecyclerView _alertRecyclerView;
        private LinearLayoutManager _layoutManager;
        private Button _closeButton;
        private ImageButton _acknowledgeButton;
        private ProgressBar _waitResponseProgress;

        /// <summary>
        /// Creation method of the dialog.
        /// </summary>
        /// <param name="activity">
        /// The current activity.
        /// </param> 
        /// <param name="subscriber">
        /// The subscriber of the device.
        /// </param>
        /// <param name="canSilence">
        /// If the user has access to press the silence button.
        /// </param>
        public AlertsDialogFragment(FragmentActivity activity, SingleBedSubscriber subscriber, bool canSilence = false) : base()
        {
            // The view model is created before the adapter because the adapter's constructor
            // subscribes to its CurrentAlerts.
            ViewModel = new AlertsDialogViewModel(subscriber, canSilence);
            ViewModel.AlertHandler = new AlertHandler(activity);
            _adapter = new AlertListAdapter(activity, ViewModel);
        }

        /// <summary>
        /// The creation point for the dialog.
        /// </summary>
        /// <param name="savedInstanceState">
        /// The bundled contents from the last instance of the dialog.
        /// </param>
        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            // The dialog content is inflated from the activity's inflater with no root, and handed
            // to an AlertDialog below.
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_alerts_dialog, null);

            _alertRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.list_view);
            _acknowledgeButton = view.FindViewById<ImageButton>(Resource.Id.acknowledge_button);
            _closeButton = view.FindViewById<Button>(Resource.Id.close_button);
            _closeButton.Text = ViewModel.ApplicationClose;
            _waitResponseProgress = view.FindViewById<ProgressBar>(Resource.Id.wait_response);

            _layoutManager = new LinearLayoutManager(Activity);

            // The adapter already holds the latest alerts from its constructor subscription, so
            // rows can appear as soon as the view is laid out.
            _alertRecyclerView.SetAdapter(_adapter);
            _alertRecyclerView.SetLayoutManager(_layoutManager);

            _closeButton.Click += OnCloseButtonClicked;

            var dialogBuilder = new AlertDialog.Builder(Activity);

            dialogBuilder.SetView(view);
            var dialog = dialogBuilder.Create();

            //Programmatically bind visibility of the view
            this.OneWayBind(ViewModel, vm => vm.IsAcknowledgeButtonActive, view => view._acknowledgeButton.Enabled)
                .DisposeWith(ViewModel!.Disposables);

            // True shows the acknowledge button, false removes it from the layout with Gone.
            this.OneWayBind(ViewModel, vm => vm.IsAcknowledgeButtonVisible,
                    view => view._acknowledgeButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(ViewModel!.Disposables);

            // Same mapping for the wait-for-response progress bar.
            this.OneWayBind(ViewModel, vm => vm.IsProgressBarVisible,
                    view => view._waitResponseProgress.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(ViewModel!.Disposables);

            // The title is re-set whenever PatientInfoString changes, after converting its HTML
            // with FromHtml.
            this.WhenAnyValue(x => x.ViewModel.PatientInfoString)
                .Select(x => x.FromHtml())
                .Subscribe(x => dialog.SetTitle(x)).DisposeWith(ViewModel!.Disposables);


            // Clicking the acknowledge button runs AcknowledgeAlarmsCommand; its enabled state is
            // bound separately from IsAcknowledgeButtonActive.
            this.BindCommand(ViewModel, vm => vm.AcknowledgeAlarmsCommand, x => x._acknowledgeButton, nameof(_acknowledgeButton.Click))
                .DisposeWith(ViewModel!.Disposables);

            // Null emissions are skipped; each non-null one opens a new EventDetailsFragment.
            ViewModel.EventDetailsToDisplay
                .Where( eventInfo => eventInfo != null)
                .Subscribe(args =>
                {
                    var dialogFragment = new EventDetailsFragment
                    {
                        Arguments = new Bundle()
                    };
                    // The event details travel as one JSON string in the fragment's arguments
                    // under this key.
                    dialogFragment.Arguments.PutString("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(args));

                    // Shown full-screen without a title, through the parent fragment manager, on
                    // top of this dialog.
                    dialogFragment.SetStyle((int) DialogFragmentStyle.NoTitle, Resource.Style.FullScreenDialogStyle);
                    dialogFragment.Show(ParentFragmentManager, nameof(EventDetailsFragment));
                })
                .DisposeWith(ViewModel!.Disposables);

            return dialog;
        }

        /// <summary>
        /// The dialog never outlives a pause; it is dismissed as soon as the fragment pauses.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            Dismiss();
        }

        /// <summary>
        /// Called when the fragment is cleaned up
        /// </summary>
        public override void OnDestroy()
        {
            // Disposing the view model ends every binding and subscription registered with its
            // Disposables, including the adapter's alert subscription.
            ViewModel.Dispose();
            ViewModel = null;
            // The layout manager is detached from the RecyclerView before either is disposed.
            _alertRecyclerView.SetLayoutManager(null);
            _alertRecyclerView.Dispose();
            _alertRecyclerView = null;
            _layoutManager.Dispose();
            _acknowledgeButton.Dispose();
            _waitResponseProgress.Dispose();
            // The click handler is removed before the button is disposed, so the disposed button
            // no longer refers to this fragment.
            _closeButton!.Click -= OnCloseButtonClicked;
            _closeButton.Dispose();
            _adapter.Dispose();
            _adapter = null;

            base.OnDestroy();
        }
        #region event handlers

        /// <summary>
        /// Closing only dismisses the dialog; teardown happens later in OnDestroy.
        /// </summary>
        private void OnCloseButtonClicked(object? sender, EventArgs args)
        {
            Dismiss();
        }
        #endregion
    }
}
