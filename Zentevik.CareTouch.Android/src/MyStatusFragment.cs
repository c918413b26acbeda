/*
 * Shows and edits the signed-in user's availability and delegation on an Android screen, and sends
 * each change to the server instead of changing local state. Radio picks, delegate actions and
 * logoff start the shared progress dialog and send a settings update or request through
 * CareTouchCommunicationService. The matching response observables then call back into UpdateUI,
 * UpdateDelegateUserDetails or a picker dialog. UpdateUI reads the current state from
 * AuthenticationMgr and rewires the delegation buttons to fit it, so it needs the views found in
 * OnCreateView. Timeouts, cancellations and the final logoff are all handled when the progress
 * dialog is dismissed.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// The fragment keeps its own delegate state in _currentDelegate and _availableDelegates; the
    /// other status and delegation data is read from AuthenticationMgr each time UpdateUI runs.
    /// </summary>
    public class MyStatusFragment : CareTouchFragmentReactive<MyStatusViewModel>
    {
        private readonly LogMgr             _logMgr             = LogMgr.Instance;
        private readonly AuthenticationMgr _authMgr           = AuthenticationMgr.Instance;
        private RadioGroup             _statusGroup;
        private ProgressDialogEx      _progressDialog;
        private View                  _delegationViewGroup;
        private TextView              _displayNameView;
        private TextView              _delegateDetails;
        private Button                _delegateActionButton1;
        private Button                _delegateActionButton2;
        private Button                _logoffButton;
        private ViewGroup             _delegateDetailsView;
        private TextView              _delegateDisplayName;
        private ImageView             _delegateUserStatus;
        private ImageButton           _delegateTextButton;
        private ImageButton           _delegateCallButton;
        /// <summary>
        /// Starts empty and is replaced by each available-delegates response. The list dialog is
        /// built from it in the same order, so a picked row index selects the matching user here.
        /// </summary>
        private EventUserList         _availableDelegates = new EventUserList();
        /// <summary>
        /// The user shown in the delegation details panel: the delegate, the delegator, or null
        /// when neither exists. UpdateUI rebuilds it, and UpdateDelegateUserDetails may swap it for
        /// a fuller copy from CareTouchProvider.
        /// </summary>
        private EventUser             _currentDelegate;
        /// <summary>
        /// Set only once logoff is confirmed; while it is true, a dismissal of the progress dialog
        /// ends in CareTouchCommunicationService.Logoff instead of an error popup.
        /// </summary>
        private bool                  _isUserLoggingOff;

        /// <summary>
        /// Rebuilds the status radio and the delegation area from AuthenticationMgr; it runs on
        /// resume and after each settings response.
        /// </summary>
        private void UpdateUI()
        {
            var currentStatus = _authMgr.UserStatus;

            // Statuses other than Available and Busy leave the radio group as it is.
            if (currentStatus == UserStatuses.Available)
            {
                ChangeStatusVisually(Resource.Id.MyStatusFragmentRadioButtonAvailable);
            }
            else if (currentStatus == UserStatuses.Busy)
            {
                ChangeStatusVisually(Resource.Id.MyStatusFragmentRadioButtonBusy);
            }

            var delegatorDisplayName = AuthenticationMgr.Instance.DelegatorName;
            var delegatorId          = AuthenticationMgr.Instance.DelegatorId;
            var delegateDisplayName  = AuthenticationMgr.Instance.DelegateName;
            var delegateId           = AuthenticationMgr.Instance.DelegateId;

            // All handlers are detached before the branches below attach the ones that fit, so
            // repeated calls never stack a second handler on the same button; removing one that
            // was not attached does nothing.
            _delegateActionButton1.Click -= OnDeleteDelegate;
            _delegateActionButton1.Click -= OnDeleteDelegator;
            _delegateActionButton1.Click -= OnDelegateFieldClicked;
            _delegateActionButton2.Click -= OnDelegationRequestAccepted;
            _delegateActionButton2.Visibility = ViewStates.Gone;
            _delegateDetails.Click -= OnDelegateFieldClicked;
            // Cleared here so that only a branch that finds a delegate or a delegator sets it
            // again.
            _currentDelegate = null;

            // A delegate takes precedence: if both a delegate name and a delegator name are set,
            // only this branch runs. For example, with DelegateName "A" and DelegatorName "B", A
            // is shown with the end or cancel action.
            if (!String.IsNullOrEmpty(delegateDisplayName))
            {
                // While the outgoing delegation is Pending, the details text gets no click handler
                // and the button reads cancel; otherwise the button reads end and the text opens
                // the delegate picker.
                if (AuthenticationMgr.Instance.DelegateStatus == DelegationStatuses.Pending)
                {
                    _delegateDetails.Text = ViewModel.MyStatusFragmentDelegateConfirmationDelegator;
                    _delegateActionButton1.Text = ViewModel.MyStatusFragmentCancelDelegation;
                }
                else
                {
                    _delegateDetails.Text = ViewModel.MyStatusFragmentDelegatedTo;
                    _delegateDetails.Click += OnDelegateFieldClicked;
                    _delegateActionButton1.Text = ViewModel.MyStatusFragmentEndDelegation;
                }

                // Both delegate states use the same handler, which sends Available with an empty
                // delegate.
                _delegateActionButton1.Click += OnDeleteDelegate;
                _currentDelegate = new EventUser { Id = delegateId, DisplayName = delegateDisplayName };           
            }
            else if (!String.IsNullOrEmpty(delegatorDisplayName))
            {
                // An incoming Pending request shows Reject on button 1, which clears the
                // delegator, and Accept on button 2; button 2 stays hidden in every other case.
                if (AuthenticationMgr.Instance.DelegatorStatus == DelegationStatuses.Pending)
                {
                    _delegateDetails.Text = ViewModel.MyStatusFragmentDelegateConfirmationDelegate;
                    _delegateDetails.Click += OnDelegateFieldClicked;
                    _delegateActionButton1.Text = ViewModel.MyStatusFragmentDelegationRequestReject;
                    _delegateActionButton2.Text = ViewModel.MyStatusFragmentDelegationRequestAccept;
                    _delegateActionButton2.Click += OnDelegationRequestAccepted;
                    _delegateActionButton2.Visibility = ViewStates.Visible;
                }
                else
                {
                    _delegateDetails.Text = ViewModel.MyStatusFragmentDelegatedBy;
                    _delegateDetails.Click += OnDelegateFieldClicked;
                    _delegateActionButton1.Text = ViewModel.MyStatusFragmentCancelDelegation;
                }
                _delegateActionButton1.Click += OnDeleteDelegator;
                _currentDelegate = new EventUser { Id = delegatorId, DisplayName = delegatorDisplayName };
            }
            else
            {		
                // With no delegation, both the text and button 1 open the picker of available
                // delegates.
                _delegateDetails.Text = ViewModel.MyStatusFragmentNoDelegatesConfigured;
                _delegateDetails.Click += OnDelegateFieldClicked;
                _delegateActionButton1.Text = ViewModel.MyStatusFragmentDelegate;
                _delegateActionButton1.Click += OnDelegateFieldClicked;
            }

            // Fills the panel at once from cached data. The GetUsersRequest below then fetches
            // fresh details, and OnUserResponseReceived redraws when that user comes back.
            UpdateDelegateUserDetails();

            //get users details
            if (_currentDelegate != null)
            {
                var usersRequest = new GetUsersRequest
                {
                    RequestType = UsersRequestTypes.SpecificUser,
                    SelectedUsers = { _currentDelegate.Id }
                };
                CareTouchCommunicationService.Instance.SendMessage(usersRequest);
            }
        }

        /// <summary>
        /// Shows the details panel for _currentDelegate, or hides it when there is none.
        /// </summary>
        private void UpdateDelegateUserDetails()
        {
            if (_currentDelegate != null)
            {
                _delegateDetailsView.Visibility = ViewStates.Visible;

                var requestedId = new GuidList { _currentDelegate.Id };
                var requestedUsers = CareTouchProvider.Instance.GetSelectedUsers(requestedId);

                //check if we got the user from server
                if (requestedUsers.TryGetValue(_currentDelegate.Id, out var existingUser))
                {
                    _currentDelegate = existingUser;
                }

                var userStatusResourceID = ResourceHelper.GetUserStatusResource(
                    _currentDelegate.UserStatus, _currentDelegate.IsConnected);

                _delegateDisplayName.Text = _currentDelegate.DisplayName;
                _delegateUserStatus.SetImageResource(userStatusResourceID);
                // The call button shows only when a phone number is known, so a stub without a
                // number hides it.
                _delegateCallButton.SetIsVisible(!String.IsNullOrEmpty(_currentDelegate.Number));
            }
            else
            {
                _delegateDetailsView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Changes the status visually.
        /// This method is very important as we disconnect the change event from the RadioButton before changing the status,
        /// and reconnect it afterwards to avoid infinite loop.
        /// </summary>
        /// <param name="statusRadioButonId">The status radio buton identifier.</param>
        private void ChangeStatusVisually(int statusRadioButonId)
        {
            _statusGroup.CheckedChange -= OnRadioButtonClicked;
            _statusGroup.Check(statusRadioButonId);
            // Reattaches the handler whether or not it was attached before the call.
            _statusGroup.CheckedChange += OnRadioButtonClicked;
        }

        /// <summary>
        /// Sends one settings update for the new status and shows the progress dialog until the
        /// response or a dismissal. An Unknown status sends nothing and starts no dialog.
        /// </summary>
        private void ChangeCurrentUserStatus(UserStatuses userStatus, EventUser selectedDelegate = null, bool shouldRemovedDelegator = false)
        {
            if (userStatus != UserStatuses.Unknown)
            {
                _progressDialog.Start();

                var settingsUpdate = new EventUserSettingsUpdate { UserStatus = userStatus };
                // Available always sends an empty EventUser as the delegate. Any other status
                // passes selectedDelegate as given, which is null unless a user was picked from
                // the list.
                settingsUpdate.Delegate = userStatus == UserStatuses.Available ? new EventUser() : selectedDelegate;

                // When set, an empty delegator goes along with the status, as when going Busy
                // while an incoming request is pending.
                if (shouldRemovedDelegator)
                {
                    settingsUpdate.Delegator = new EventUser();
                }

                CareTouchCommunicationService.Instance.SendMessage(settingsUpdate);
            }
        }
      
        /// <summary>
        /// Displays the list of available users allowed to be delegated.
        /// </summary>
        private void ShowAvailableDelegateUsers()
        {
            // The dialog is dismissed by OnAvailableDelegatesReceived, which then shows the picker
            // or an error.
            _progressDialog.Start();
            
            var delegateRequest = new GetAvailableDelegatesRequest();
            CareTouchCommunicationService.Instance.SendMessage(delegateRequest);
        }

        #region Overrides of Fragment
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The cast throws if the hosting activity is not an AppCompatActivity.
            var activity = (AndroidX.AppCompat.App.AppCompatActivity)BaseActivity;
            activity.SupportActionBar.Title = AppResx.MyStatusFragmentTitle;

            var view = inflater.Inflate(Resource.Layout.MyStatusFragment, container, false);

            //initializing UI objects

            _statusGroup             = view.FindViewById<RadioGroup>(Resource.Id.MyStatusFragmentRadioGroup);
            _delegateDetails          = view.FindViewById<TextView>(Resource.Id.MyStatusFragmentDelegationInfo);
            _delegateActionButton1    = view.FindViewById<Button>(Resource.Id.MyStatusFragmentActionButton1);
            _delegateActionButton2    = view.FindViewById<Button>(Resource.Id.MyStatusFragmentActionButton2);
            _displayNameView         = view.FindViewById<TextView>(Resource.Id.MyStatusFragmentDisplayName);
            _logoffButton             = view.FindViewById<Button>(Resource.Id.MyStatusFragmentLogoffButton);

            _logoffButton.Text = AppResx.MyStatusFragmentButtonLogoff; 

            var username = view.FindViewById<TextView>(Resource.Id.MyStatusFragmentTextViewUsername);
            username.Text = AppResx.MyStatusFragmentTitle;

            var availableRadioButton = view.FindViewById<RadioButton>(Resource.Id.MyStatusFragmentRadioButtonAvailable);
            availableRadioButton.Text = AppResx.MyStatusFragmentRadioButtonAvailable;   
            var busyRadioButton = view.FindViewById<RadioButton>(Resource.Id.MyStatusFragmentRadioButtonBusy);
            busyRadioButton.Text = AppResx.MyStatusFragmentRadioButtonBusy;

            var myDelegationHeader = view.FindViewById<TextView>(Resource.Id.MyStatusFragmentTextViewDelegationHeader);
            myDelegationHeader.Text = AppResx.MyStatusFragmentTextViewDelegationHeader;

            _delegationViewGroup      = view.FindViewById<View>(Resource.Id.MyStatusFragmentGroup);
            _delegateDetailsView      = view.FindViewById<ViewGroup>(Resource.Id.MyStatusFragmentDelegationDetailsView);
            _delegateDisplayName      = view.FindViewById<TextView>(Resource.Id.UserListItemDisplayName);
            _delegateUserStatus       = view.FindViewById<ImageView>(Resource.Id.UserListItemStatus);
            _delegateTextButton       = view.FindViewById<ImageButton>(Resource.Id.MyStatusFragmentImageViewTextMessage);
            _delegateCallButton       = view.FindViewById<ImageButton>(Resource.Id.MyStatusFragmentImageViewCall);
            _delegateTextButton.SetColorFilter(global::Android.Graphics.Color.White);
            _delegateCallButton.SetColorFilter(global::Android.Graphics.Color.White);

            _logoffButton.Click             += OnLogoffClicked;
            _delegateTextButton.Click       += OnTextDelegateClicked;
            _delegateCallButton.Click       += OnCallDelegateClicked;

            // One dialog instance serves every request on this screen; its Dismissed event drives
            // the error popups and the logoff path.
            _progressDialog = new ProgressDialogEx(Activity, 5000);
            _progressDialog.SetTitle(AppResx.EventDetailsActivityProgressDialogTitle);
            _progressDialog.SetMessage(AppResx.EventDetailsActivityProgressDialogDetails);
            _progressDialog.Dismissed += OnDialogDismissed;

            _displayNameView.Text = Business.AuthenticationMgr.Instance.DisplayName;
            // Falls back to the username when no display name is set.
            if (String.IsNullOrEmpty(_displayNameView.Text))
            {
                _displayNameView.Text = Business.AuthenticationMgr.Instance.Username;
            }

			// A new view model is created for each view. Its Disposables holds the bindings below,
			// and it is disposed in OnDestroyView.
			ViewModel = new MyStatusViewModel();

			// The radio group and the delegation group both follow the same flag, so they show or
			// hide together.
			this.OneWayBind(ViewModel,
				vm => vm.IsUserStatusDetailsVisible,
				fragment => fragment._statusGroup.Visibility,
				value => value ? ViewStates.Visible : ViewStates.Gone)
				.DisposeWith(ViewModel.Disposables);

			this.OneWayBind(ViewModel,
				vm => vm.IsUserStatusDetailsVisible,
				fragment => fragment._delegationViewGroup.Visibility,
				value => value ? ViewStates.Visible : ViewStates.Gone)
				.DisposeWith(ViewModel.Disposables);

			this.OneWayBind(ViewModel,
				vm => vm.IsTextMessageButtonVisible,
				fragment => fragment._delegateTextButton.Visibility,
				value => value ? ViewStates.Visible : ViewStates.Gone)
				.DisposeWith(ViewModel.Disposables);

			// Replaces the AppResx text set earlier, so the view model's string is the one shown.
			_logoffButton.Text = ViewModel.MyStatusFragmentButtonLogoff;

			return view;
        }

        public override void OnStart()
        {          
            base.OnStart();

            // The status change handler is attached only while the fragment is started; OnStop
            // detaches it.
            _statusGroup.CheckedChange += OnRadioButtonClicked;

            // These two subscriptions go into OnStopDisposables, while the ones in OnResume go
            // into OnPauseDisposables, so the two sets end at different points in the lifecycle.
            CareTouchCommunicationService.Instance.ConnectionStatusChanged.Subscribe(OnConnectionStatusChanged).DisposeWith(OnStopDisposables);
            CareTouchCommunicationService.Instance.AvailableDelegatesResponseReceived.Subscribe(OnAvailableDelegatesReceived).DisposeWith(OnStopDisposables);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Subscribing before UpdateUI matters: UpdateUI may send a GetUsersRequest, and its
            // response is handled only through this subscription.
            CareTouchCommunicationService.Instance.UserSettingsResponseReceived.Subscribe(OnUserSettingsReceived).DisposeWith(OnPauseDisposables);
            CareTouchCommunicationService.Instance.GetUsersResponseReceived.Subscribe(OnUserResponseReceived).DisposeWith(OnPauseDisposables);
            
            UpdateUI();
        }

        public override void OnPause()
        {  
            base.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();

            _statusGroup.CheckedChange  -= OnRadioButtonClicked;

            // Success is the status OnDialogDismissed treats as quiet, so no error popup follows;
            // during a confirmed logoff it still proceeds to Logoff without logging the warning.
            _progressDialog.Dismiss(DialogDismissStatuses.Success);
        }

        public override void OnDestroyView()
        {
            // Disposing the view model first ends the bindings held in its Disposables before the
            // bound views are disposed.
            ViewModel.Dispose();
            // Each handler attached in OnCreateView is detached before its view is disposed.
            _delegateTextButton.Click       -= OnTextDelegateClicked;
            _delegateCallButton.Click       -= OnCallDelegateClicked;
            _progressDialog.Dismissed       -= OnDialogDismissed;
            Dispose(_progressDialog);

            _logoffButton.Click             -= OnLogoffClicked;
            Dispose(_logoffButton);
            Dispose(_statusGroup);
            Dispose(_displayNameView);
            Dispose(_delegateDetails);
            Dispose(_delegateActionButton1);
            Dispose(_delegateActionButton2);
            Dispose(_delegateDetailsView);
            Dispose(_delegateDisplayName);
            Dispose(_delegateUserStatus);
            Dispose(_delegateTextButton);
            Dispose(_delegateCallButton);
            Dispose(_delegationViewGroup);
            base.OnDestroyView();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The visible check is put back on the other button at once, so the group keeps showing
        /// the old status until the server answers and UpdateUI checks the right one.
        /// </summary>
        private void OnRadioButtonClicked(object sender, RadioGroup.CheckedChangeEventArgs args)
        {
            UserStatuses userStatus = UserStatuses.Unknown;
            switch (args.CheckedId)
            {
                // Picking Available re-checks Busy and sends Available; picking Busy re-checks
                // Available and first asks for confirmation.
                case Resource.Id.MyStatusFragmentRadioButtonAvailable:
                {
                    userStatus = UserStatuses.Available;
                    ChangeStatusVisually(Resource.Id.MyStatusFragmentRadioButtonBusy);
                    break;
                }
                case Resource.Id.MyStatusFragmentRadioButtonBusy:
                {
                    userStatus = UserStatuses.Busy;
                    ChangeStatusVisually(Resource.Id.MyStatusFragmentRadioButtonAvailable);
                    break;
                }
            }

            // Busy goes through a confirm dialog: OK sends Busy, the neutral button opens the
            // delegate picker instead, and cancel has no handler here.
            if (userStatus == UserStatuses.Busy)
            {
                //make sure the confirm busy status dialog remains open after screen rotation - UT-135
                var dialog = new SimpleDialogFragmentEx(new SimpleDialogFragmentArgs
                {
                    TitleString          = ViewModel.ApplicationConfirm,
                    MessageString        = ViewModel.MyStatusFragmentBusyConfirm,
                    PositiveButtonString = ViewModel.ApplicationOk,
                    NeutralButtonString  = ViewModel.MyStatusFragmentDelegate,
                    NegativeButtonString = ViewModel.ApplicationCancel
                });

                dialog.SetPositiveHandler(OnConfirmBusyStatusClicked);
                dialog.SetNeutralHandler(OnDelegateAssignmentsClicked);
                dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
            }
            else
            {
                // Any other id leaves userStatus as Unknown, which ChangeCurrentUserStatus
                // ignores.
                ChangeCurrentUserStatus(userStatus);
            }
        }

        private void OnDelegateFieldClicked(object sender, EventArgs args)
        {
            ShowAvailableDelegateUsers();
        }

        private void OnDelegateAssignmentsClicked(object sender, DialogClickEventArgs args)
        {
            ShowAvailableDelegateUsers();
        }

        private void OnConfirmBusyStatusClicked(object sender, DialogClickEventArgs args)
        {
            // True only when a delegator is set and its status is still Pending; in that case
            // going Busy also sends an empty delegator, and any other delegator status is left
            // untouched.
            var acceptedDelegator = _authMgr.DelegatorId != Guid.Empty &&
                                  _authMgr.DelegatorStatus == DelegationStatuses.Pending;

            // No delegate is passed, so the update carries a null Delegate.
            ChangeCurrentUserStatus(UserStatuses.Busy, null, acceptedDelegator);
        }

        private void OnDelegateUserSelected(object sender, DialogClickEventArgs args)
        {
            // args.Which is the row index in the list dialog. The rows were built from
            // _availableDelegates in order, so row 2 selects _availableDelegates[2].
            var delegateUser = _availableDelegates[args.Which];
            // Choosing a delegate also sets the user Busy in the same update.
            ChangeCurrentUserStatus(UserStatuses.Busy, delegateUser);
        }

        /// <summary>
        /// Ends or cancels an outgoing delegation by setting Available and sending an empty
        /// delegate in one update.
        /// </summary>
        private void OnDeleteDelegate(object sender, EventArgs args)
        {
            _progressDialog.Start();

            var settingsUpdate = new EventUserSettingsUpdate
            {
                UserStatus = UserStatuses.Available,
                Delegate = new EventUser()
            };

            CareTouchCommunicationService.Instance.SendMessage(settingsUpdate);
        }

        /// <summary>
        /// Clears an incoming delegation, whether a pending request or an accepted one, by sending
        /// an empty delegator with no status set.
        /// </summary>
        private void OnDeleteDelegator(object sender, EventArgs args)
        {
            _progressDialog.Start();

            var settingsUpdate = new EventUserSettingsUpdate
            {
                Delegator = new EventUser()
            };

            CareTouchCommunicationService.Instance.SendMessage(settingsUpdate);
        }

        /// <summary>
        /// Accepts the pending incoming request by sending a delegator that carries only the Id
        /// from _currentDelegate, which UpdateUI set to the delegator in this state.
        /// </summary>
        private void OnDelegationRequestAccepted(object sneder, EventArgs args)
        {
            _progressDialog.Start();

            var settingsUpdate = new EventUserSettingsUpdate
            {
                Delegator = new EventUser()
            };

            settingsUpdate.Delegator.Id = _currentDelegate.Id;

            CareTouchCommunicationService.Instance.SendMessage(settingsUpdate);
        }

        private void OnLogoffClicked(object sender, EventArgs args)
        {
            // The callback runs only after the user confirms. IsUserAMonkey is true under the
            // Android monkey UI tester, and in that case nothing is sent.
            ViewModel.ShowLogOffConfirmation(() => 
            {
                if (global::Android.App.ActivityManager.IsUserAMonkey == false)
                {
                    // Set before sending, so the dismissal that ends this request takes the logoff
                    // path.
                    _isUserLoggingOff = true;
                    ChangeCurrentUserStatus(UserStatuses.LoggedOff);
                }
            });
        }

        /// <summary>
        /// Handles the response to any settings update sent from this screen.
        /// </summary>
        private void OnUserSettingsReceived(EventUserSettingsResponse settings)
        {
            // Redraws first, so the radio and delegation area show the server's state before any
            // popup appears.
            UpdateUI();

            // During logoff, this dismissal with Success triggers the actual Logoff in
            // OnDialogDismissed.
            _progressDialog.Dismiss(DialogDismissStatuses.Success);

            if (settings.Result.Result != EventResults.Success)
            {
                var resultText = settings.Result.ResultText;

                // Falls back to a generic message when the server gives no text.
                if (String.IsNullOrEmpty(resultText))
                {
                    resultText = ViewModel.ErrorsFailedToUpdateUserSettings;
                }

                var dialog = new SimpleDialogFragmentEx(ViewModel.ApplicationError, resultText, ViewModel.ApplicationOk);
                dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
            }
            else if (settings.DelegateStatus== DelegationStatuses.Pending)
            {
                var delegatorName = settings.Delegate == null ? String.Empty : settings.Delegate.DisplayName;
                var message = String.Format(ViewModel.MyStatusFragmentDelegationRequestMessage, delegatorName);

                var dialog = new SimpleDialogFragmentEx(ViewModel.MyStatusFragmentDelegationRequestTitle, message, ViewModel.ApplicationOk);
                dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
            }
        }

        private void OnAvailableDelegatesReceived(GetAvailableDelegatesResponse response)
        {
            _progressDialog.Dismiss(DialogDismissStatuses.Success);

            _availableDelegates = response.Delegates;

            // An empty list shows an error and no picker.
            if (_availableDelegates.Count == 0)
            {
                var dialog = new SimpleDialogFragmentEx(
                    ViewModel.ApplicationError, 
                    ViewModel.MyStatusFragmentNoDelegatesAvailable, 
                    ViewModel.ApplicationOk);

                dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                return;
            }

            // Names are added in list order, which OnDelegateUserSelected relies on to map the
            // picked row back.
            var userNames = new StringList();
            foreach (var user in _availableDelegates)
            {
                userNames.Add(user.DisplayName);
            }

            var listDialog = new ListSelectDialogFragmentEx(
                ViewModel.MyStatusFragmentSelectUser, 
                userNames, 
                OnDelegateUserSelected);

            listDialog.AddNegativeButtonText(ViewModel.ApplicationCancel);

            listDialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
        }

        /// <summary>
        /// An authentication failure or timeout cancels the pending request. OnDialogDismissed then
        /// shows the unable-to-send error, or logs off if a logoff is under way.
        /// </summary>
        private void OnConnectionStatusChanged(ConnectionUpdateArgs args)
        {
            if ((args.Status == ConnectionStatuses.AuthenticationFailed) ||
                (args.Status == ConnectionStatuses.AuthenticationTimeout))
            {
                //termination dialog if the user gets logged off
                _progressDialog.Dismiss(DialogDismissStatuses.Cancelled);
            }
        }

        private void OnUserResponseReceived(GetUsersResponse response)
        {
            // Responses that do not contain the current delegate or delegator are ignored.
            if (_currentDelegate != null && response.Users.Exists(x => x.Id == _currentDelegate.Id))
            {
                UpdateDelegateUserDetails();
            }
        }

        private void OnCallDelegateClicked(object sender, EventArgs e)
        {
            if (_currentDelegate != null)
            {
                VoiceCommunicationHelper.StartVoiceCall(BaseActivity, _currentDelegate.Number);
            }
        }

        private void OnTextDelegateClicked(object sender, EventArgs e)
        {
            if (_currentDelegate != null)
            {
                var args = new ConversationScreenArguments();
                args.UsersInConversation.Add(_currentDelegate.Id);
                BaseActivity.NavigationMgr.DisplayConversation(args);
            }
        }

        /// <summary>
        /// Handles every progress-dialog outcome in one place.
        /// </summary>
        private void OnDialogDismissed(object sender, DismissedStatusEventArgs args)
        {
            // Once logoff is confirmed, any dismissal logs off. A status other than Success means
            // the server did not acknowledge, which is logged as a warning first.
            if (_isUserLoggingOff)
            {
                if (args.Status != DialogDismissStatuses.Success)
                {
                    _logMgr.LogToServer("Log off button clicked without server acknowledgement.", EventLogSeverities.Warning, EventLogTypes.Portal);
                }
                CareTouchCommunicationService.Instance.Logoff();
            }
            else
            {
                switch (args.Status)
                {
                    // Success and Failure show no popup here.
                    case DialogDismissStatuses.Success:
                    case DialogDismissStatuses.Failure:
                    {
                        break;
                    }
                    // A timeout reports that no response came.
                    case DialogDismissStatuses.Timeout:
                    {
                        var dialog = new SimpleDialogFragmentEx(
                            ViewModel.ApplicationError, 
                            ViewModel.ErrorsNoResponse, 
                            ViewModel.ApplicationOk);

                        dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                        break;
                    }
                    // Cancelled, as set by OnConnectionStatusChanged, reports that the request
                    // could not be sent.
                    case DialogDismissStatuses.Cancelled:
                    {
                            var dialog = new SimpleDialogFragmentEx(
                            ViewModel.ApplicationError,
                            ViewModel.ErrorsUnableToSend,
                            ViewModel.ApplicationOk);

                        dialog.Show(ParentFragmentManager, "SimpleDialogFragmentEx");
                        break;
                    }
                }       
            }
        }
        #endregion
    }
}
