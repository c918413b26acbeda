/*
 * Shows one care event's details, either as a popup dialog or full screen inside a fragment
 * container, with the details and actions coming from EventDetailsPopupViewModel. OnCreateView
 * rebuilds the view model from JSON arguments, inflates the layout and binds button visibility,
 * enabled state and clicks. Every binding and subscription goes into the view model's Disposables,
 * so disposing the view model in OnDestroyView releases them together. The remaining lifecycle
 * overrides pass start, stop and creation on to the view model, and add the back-press handler
 * only while the fragment is resumed. For small notification popups, a layout listener caps the
 * dialog's height.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using ReactiveUI.AndroidX;
using Zentevik.Platform;
using AndroidX.AppCompat.App;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class EventDetailsFragment : ReactiveDialogFragment<EventDetailsPopupViewModel>
    {
        /// <summary>
        /// Upper limit on content height as a share of the dialog height. With a dialog height of
        /// 1000 the cap is 600 pixels.
        /// </summary>
        private const float MaxScreenSizeRatio = (float)0.6;

        private ProgressDialogView _progressDialog;

        private View _mainView;
        private View _bedLabelView;
        private LinearLayout _buttonLayout;
        private ImageButtonEx _acceptButton;
        private ImageButtonEx _escalateButton;
        private ImageButton _closePopupButton;
        private ImageButtonEx _attachButton;
        private ImageButtonEx _callbackButton;
        private ImageButtonEx _liveViewButton;
        private ImageButtonEx _navigateToStatusButton;
        private ProgressBar _loadingIndicator;
        private ImageButton _btnSaveWavestrip;

        public const string Name = "EventDetailsFragment";

        /// <summary>
        /// Back-press callback that the host activity calls while this fragment is resumed. It
        /// returns true only when it handled the press by finishing the activity, which happens
        /// only when the fragment is visible and the application state asks for it. Otherwise it
        /// returns false so the press goes on to other handlers.
        /// </summary>
        private bool HandleBackButtonIfVisible()
        {
            if (IsVisible && ApplicationState.Instance.ExitActivityOnBackButton)
            {
                Activity.Finish();
                return true;
            }

            return false;
        }

        #region BaseFragment-Overrides
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A null Dialog means the fragment is hosted full screen, so the action bar is hidden
            // here and shown again in OnDestroyView.
            if (Dialog == null)
            {
                var activity = (BaseCareTouchActivity)Activity;
                activity.SupportActionBar.Hide();
            }
            else
            {
                // In popup mode, a tap outside the dialog cancels it.
                Dialog.SetCanceledOnTouchOutside(true);
            }

            // The caller must store the serialized EventDetailsPopupArguments in the Arguments
            // bundle under this exact key.
            EventDetailsPopupArguments eventDetailsPopupArguments = JsonConvert.DeserializeObject<EventDetailsPopupArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));
            // A new view model is built each time the view is created. Both casts require the host
            // activity to be a BaseCareTouchActivity.
            ViewModel = new EventDetailsPopupViewModel(eventDetailsPopupArguments)
            {
                AlertHandler = new AlertHandler(Activity),
                NavigationMgr = ((BaseCareTouchActivity)Activity).NavigationMgr,
            };

            // The progress dialog is disposed along with the view model, not separately.
            _progressDialog = new ProgressDialogView(Activity, ViewModel.ProgressDialog)
                .DisposeWith(ViewModel.Disposables);

            _mainView = inflater.Inflate(Resource.Layout.view_event_details_popup, null);
            // The height cap is applied only when the server settings choose small notification
            // popups.
            if (EventMessageHelper.IsSmallNotificationPopup(CareTouchProvider.Instance.GetServerSettings()))
            {
                _mainView.LayoutChange += OnViewLayoutChanged;
            }
            _bedLabelView = _mainView.FindViewById<TextView>(Resource.Id.bedLabel);
            _loadingIndicator = _mainView.FindViewById<ProgressBar>(Resource.Id.loadingIndicator);
            _buttonLayout = _mainView.FindViewById<LinearLayout>(Resource.Id.buttonLayout);
            _attachButton = _mainView.FindViewById<ImageButtonEx>(Resource.Id.buttonAttach);
            _acceptButton = _mainView.FindViewById<ImageButtonEx>(Resource.Id.buttonAccept);
            _escalateButton = _mainView.FindViewById<ImageButtonEx>(Resource.Id.buttonEscalate);
            _callbackButton = _mainView.FindViewById<ImageButtonEx>(Resource.Id.buttonCallback);
            _liveViewButton = _mainView.FindViewById<ImageButtonEx>(Resource.Id.buttonLiveView);
            _navigateToStatusButton = _mainView.FindViewById<ImageButtonEx>(Resource.Id.buttonNavigateToStatus);
            _closePopupButton = _mainView.FindViewById<ImageButton>(Resource.Id.buttonClose);
            _btnSaveWavestrip = _mainView.FindViewById<ImageButton>(Resource.Id.buttonSaveWavestrip);
            // True maps to Visible and false to Gone, so a hidden element takes up no layout
            // space.
            this.OneWayBind(ViewModel, vm => vm.IsLoadingIndicatorVisible, view => view._loadingIndicator.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsActionButtonLayoutVisible, view => view._buttonLayout.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsAcceptButtonVisible, view => view._acceptButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsEscalateButtonVisible, view => view._escalateButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsCallbackButtonVisible, view => view._callbackButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsLiveViewButtonVisible, view => view._liveViewButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsAttachButtonVisible, view => view._attachButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsNavigateToStatusButtonVisible, view => view._navigateToStatusButton.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsSaveWavestripButtonVisible, view => view._btnSaveWavestrip.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            // Enabled bindings take the view model's boolean directly, with no converter.
            this.OneWayBind(ViewModel, vm => vm.IsAcceptButtonEnabled, view => view._acceptButton.Enabled).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.IsEscalateButtonEnabled, view => view._escalateButton.Enabled).DisposeWith(ViewModel.Disposables);
            // The bed label can always be bound to its command, but it accepts taps only while the
            // view model says it is clickable.
            this.OneWayBind(ViewModel, vm => vm.IsBedLabelClickable, view => view._bedLabelView.Enabled).DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.AcceptEventCommand, x => x._acceptButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.EscalateEventCommand, x => x._escalateButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.CallbackEventCommand, x => x._callbackButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.LiveViewEventCommand, x => x._liveViewButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.AttachEventCommand, x => x._attachButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.NavigateToStatusEventCommand, x => x._navigateToStatusButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.PopupClosedCommand, x => x._closePopupButton, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.SaveWavestripCommand, x => x._btnSaveWavestrip, "Click").DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.NavigateToBedInfoCommand, x => x._bedLabelView, "Click").DisposeWith(ViewModel.Disposables);

            // DismissAllowingStateLoss lets the fragment close even after the activity has saved
            // its state. Dismissed is always raised with the OnBackButtonPressed status and an
            // empty message, whatever caused the dismissal.
            ViewModel.DismissPopup.Subscribe(x =>
            {
                DismissAllowingStateLoss();
                DelegateHelper.Fire(Dismissed, this, new DismissedStatusEventArgs(DialogDismissStatuses.OnBackButtonPressed, string.Empty));
                if (Dialog == null)
                {
                    // When using the fragment in a fragment container (full screen) we need to finish the activity that contains the
                    // fragment container. When using it in a dialog that isn't handled, because the dialog is not a child of the activity.
                    Activity.Finish();
                }
            }).DisposeWith(ViewModel.Disposables);

            // Each event the view model emits is inflated again into the same main view, so the
            // shown details follow the latest value.
            ViewModel.EventToDisplay.Subscribe(eventInfo => LayoutInflaterHelper.InflateEventInfoView(Activity, eventInfo, _mainView)).DisposeWith(ViewModel.Disposables);
            return _mainView;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // InitializeViewModel reports whether it started a navigation. When it did and the
            // fragment is being restored from saved state, the fragment removes itself.
            bool isNavigating = ViewModel.InitializeViewModel();
            if (isNavigating && savedInstanceState != null)
            {
                Dismiss();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Paired with OnViewHiddenBase in OnStop, so the view model sees one visible/hidden
            // cycle per start/stop.
            ViewModel.OnViewVisibleBase();
        }

        public override void OnResume()
        {
            // Only ActivityEx hosts support back-press actions. Under any other activity the
            // handler is never added.
            if (Activity is ActivityEx baseActivityEx)
            {
                baseActivityEx.AddBackPressAction(HandleBackButtonIfVisible);
            }

            base.OnResume();
        }

        public override void OnPause()
        {
            if (Activity is ActivityEx baseActivityEx)
            {
                // Removing the handler on pause matches adding it on resume, so a paused fragment
                // never handles the back button.
                baseActivityEx.RemoveBackPressAction(HandleBackButtonIfVisible);
            }

            base.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();
            ViewModel.OnViewHiddenBase();
        }

        public override void OnDestroyView()
        {
            // In full-screen mode, this shows the action bar again after OnCreateView hid it.
            if (Dialog == null)
            {
                var activity = (BaseCareTouchActivity)Activity;
                activity.SupportActionBar.Show();
            }

            // The layout listener is detached before disposal so a late layout pass does not touch
            // a torn-down dialog.
            _mainView.LayoutChange -= OnViewLayoutChanged;
            // Disposing the view model also disposes every binding, subscription and the progress
            // dialog registered on its Disposables.
            ViewModel.Dispose();
            LayoutInflaterHelper.DisposeAllChildViews(_mainView, true);

            base.OnDestroyView();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // Dismissing the dialog by any path, such as an outside tap or the back key, raises
            // the same Dismissed event as the view model's DismissPopup signal.
            DelegateHelper.Fire(Dismissed, this, new DismissedStatusEventArgs(DialogDismissStatuses.OnBackButtonPressed, string.Empty));
            base.OnDismiss(dialog);
        }

        #endregion // BaseFragment-Overrides

        public event EventHandler<DismissedStatusEventArgs> Dismissed;

        #region Private-Methods
        /// <summary>
        /// Sizes the popup window after each layout pass. It has an effect only in dialog mode,
        /// because full-screen hosting has no window to resize.
        /// </summary>
        private void OnViewLayoutChanged(object sender, View.LayoutChangeEventArgs args)
        {
            //The Dialog is only available for popups:
            if (Dialog != null)
            {
                // Example: with a dialog height of 1000 and content measuring 700, the ratio 0.7
                // exceeds 0.6. The window is then set to 600 high, and the listener detaches so
                // later layouts keep that fixed height.
                int dialogHeight = DeviceHelper.GetDialogHeight(Dialog);
                if (((float)(args.Bottom - args.Top) / dialogHeight) > MaxScreenSizeRatio)
                {
                    Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, (int)(dialogHeight * MaxScreenSizeRatio));
                    _mainView.LayoutChange -= OnViewLayoutChanged;
                }
                else
                {
                    // Content at or under the cap lets the window wrap it, and the listener stays
                    // attached to check again on the next layout.
                    Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                }
            }
        }

        #endregion
    }
}
