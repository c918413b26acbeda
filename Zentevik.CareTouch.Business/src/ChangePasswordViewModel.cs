/*
 * Drives a change-password screen. It checks the three entered passwords, sends a change request
 * to one of two back ends chosen by the arguments' ChangePasswordServer, and turns the reply into
 * an error message or a success snackbar followed by leaving the screen. A 5-second timer
 * subscription kept in ServerResponseTimerSubscription also serves as the flag for a request in
 * flight: while it is non-null the loading indicator shows and the update button is disabled. The
 * reply handlers, the timeout and the connection-loss watchers each clear it first. OnViewVisible
 * subscribes to replies and connection status before starting the matching service, and
 * OnViewHidden stops that same service.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Zentevik.Platform;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business.Resources.Resx;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Milliseconds the success snackbar stays on screen, passed to AlertHandler.ShowSnackbar.
        /// </summary>
        private const int SnackbarDelay = 2500;
        private readonly System.Reactive.Concurrency.IScheduler _mainScheduler;
        private readonly System.Reactive.Concurrency.IScheduler _taskScheduler;
        private readonly MobilityConnectionService _mobilityService;
        private readonly CareTouchCommunicationService _notificationService;
        private readonly ChangePasswordScreenArguments _settings;
        private readonly AuthenticationMgr _authMgr;
        /// <summary>
        /// Handle to the pending no-response timer. Non-null means a request is waiting for a
        /// reply, and IsLoadingVisible is derived from exactly that. It is assigned in
        /// ChangePasswordImpl and cleared through DisposeTimerSubscription.
        /// </summary>
        [Reactive] private IDisposable ServerResponseTimerSubscription { get; set; }
        [ObservableAsProperty] public bool IsLoadingVisible { get; }
        [ObservableAsProperty] public bool IsUpdateButtonEnabled { get; }
        /// <summary>
        /// An empty string means there is no error to show. It is reset at the start of every
        /// submit.
        /// </summary>
        [Reactive] public string ErrorMessage { get; private set; }
        [Reactive] public string OriginalPasswordValue { get; set; }
        [Reactive] public string NewPasswordValue { get; set; }
        [Reactive] public string ConfirmPasswordValue { get; set; }
        public string ScreenTitle { get; }
        public string ChangePasswordButtonText { get; }
        public string OriginalPasswordFieldLabel { get; }
        public string NewPasswordFieldLabel { get; }
        public string ConfirmPasswordFieldLabel { get; }
        public string UserInstructionsText { get; }
        public string PasswordComplexityRequirement { get; }
        /// <summary>
        /// Reads from the screen arguments on every get, while PasswordComplexityRequirement copies
        /// the same value once in the constructor.
        /// </summary>
        public string PasswordComlexityRequirements
        {
            get
            {
                return _settings.PasswordRequirement;
            }
        }
        /// <summary>
        /// Passes the RxApp main and task-pool schedulers and the singleton services and managers
        /// to the injectable constructor below.
        /// </summary>
        public ChangePasswordViewModel(ChangePasswordScreenArguments args) :
            this(args,
                ReactiveUI.RxApp.MainThreadScheduler,
                ReactiveUI.RxApp.TaskpoolScheduler,
                CareTouchCommunicationService.Instance,
                MobilityConnectionService.Instance,
                ConnectionConfigurationMgr.Instance,
                AuthenticationMgr.Instance)
        {
        }

        /// <summary>
        /// configMgr is read only to choose the instruction text and is not stored.
        /// </summary>
        public ChangePasswordViewModel(ChangePasswordScreenArguments args,
            System.Reactive.Concurrency.IScheduler mainScheduler,
            System.Reactive.Concurrency.IScheduler taskScheduler,
            CareTouchCommunicationService notificationService, 
            MobilityConnectionService mobilityService,
            ConnectionConfigurationMgr configMgr,
            AuthenticationMgr authMgr
            )
        {
            ErrorMessage = string.Empty;
            OriginalPasswordValue = string.Empty;
            NewPasswordValue = string.Empty;
            ConfirmPasswordValue = string.Empty;
            ScreenTitle = AppResx.ChangePasswordScreenTitle;
            ChangePasswordButtonText = AppResx.ChangePasswordUpdateButton;
            OriginalPasswordFieldLabel = AppResx.ChangePasswordCurrentPassword;
            NewPasswordFieldLabel = AppResx.ChangePasswordNewPassword;
            ConfirmPasswordFieldLabel = AppResx.ChangePasswordConfirmPassword;
            _mainScheduler = mainScheduler;
            _taskScheduler = taskScheduler;
            _notificationService = notificationService;
            _mobilityService = mobilityService;
            _settings = args;
            // Uses the display name when one is set and the username otherwise. For example, an
            // empty display name with username "nurse1" puts "nurse1" into the instruction text.
            string userstring = string.IsNullOrEmpty(_settings.UserDisplayName) ? _settings.Username : _settings.UserDisplayName;
            _authMgr = authMgr;
            // The secondary-connection wording is used only when both the password server and the
            // configured secondary connection are LocalArchitecture. Any other combination gets
            // the standard instruction.
            if (args.ChangePasswordServer == ConnectionInfoType.LocalArchitecture && configMgr.SecondaryConnectionInfo.ConnectionType == ConnectionInfoType.LocalArchitecture)
            {
                this.UserInstructionsText = String.Format(AppResx.ChangePasswordInstructionSecondaryConnection, userstring);
            }
            else
            {
                this.UserInstructionsText = String.Format(AppResx.ChangePasswordScreenInstruction, userstring);
            }
            PasswordComplexityRequirement = _settings.PasswordRequirement;
            // The loading indicator is true exactly while a response timer is pending, and it is
            // delivered on the main scheduler.
            this.WhenAnyValue(vm => vm.ServerResponseTimerSubscription)
                .Select(x => x != null)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsLoadingVisible)
                .DisposeWith(Disposables);

            // The button state is the inverse of the loading flag. initialValue true keeps the
            // button enabled before the first value arrives.
            this.WhenAnyValue(x => x.IsLoadingVisible)
                .Select(x => !x)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsUpdateButtonEnabled, initialValue: true)
                .DisposeWith(Disposables);

            ChangePasswordCommand = ReactiveCommand.Create(this.ChangePasswordImpl); //can't be async or it will cause a crash
        }

        public ReactiveCommand<Unit, Unit> ChangePasswordCommand { get; }
        private Unit ChangePasswordImpl()
        {
            // Clears any earlier error so that a stale message does not survive a new attempt.
            ErrorMessage = string.Empty;

            // A failed check sets ErrorMessage itself and returns before any timer or request is
            // created, so the loading state never appears.
            if (!ValidateInput()) return Unit.Default;

            // Starts the 5000 ms timeout on the task scheduler, and assigning it turns on
            // IsLoadingVisible. If no reply handler or connection watcher clears it first, the
            // callback runs on the main scheduler, clears it and shows the no-response error.
            ServerResponseTimerSubscription = Observable.Timer(TimeSpan.FromMilliseconds(5000), _taskScheduler)
                .ObserveOn(_mainScheduler)
                .Subscribe(x =>
                {
                    DisposeTimerSubscription();
                    ErrorMessage = AppResx.ErrorsNoResponse;
                });

            // This choice of back end must match the one in OnViewVisible, because the reply is
            // only listened for on the service subscribed there.
            if (_settings.ChangePasswordServer == ConnectionInfoType.LocalArchitecture)
            {
                MobileChangePasswordRequest request = new MobileChangePasswordRequest()
                {
                    NewPassword = NewPasswordValue,
                    OldPassword = OriginalPasswordValue,
                    UserName = this._settings.Username
                };
                // The outcome is not taken from this call. It arrives through
                // PasswordUpdateResponseReceived or through the timeout.
                _mobilityService.SendMessageAsync(request);
            }
            else
            {
                ChangePasswordRequest request = new ChangePasswordRequest()
                {
                    NewPassword = NewPasswordValue,
                    OldPassword = OriginalPasswordValue,
                    UserName = this._settings.Username
                };
                // The reply arrives through ChangePasswordResponseReceived, which OnViewVisible
                // subscribes to.
                _notificationService.SendMessage(request);
            }

            return Unit.Default; //need to return Unit.Default to satisfy ReactiveCommand requirements
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, so only one message is shown. For
        /// example, an empty confirm field reports a missing field even if the other two values
        /// differ.
        /// </summary>
        private bool ValidateInput()
        {
            if (string.IsNullOrEmpty(OriginalPasswordValue) || string.IsNullOrEmpty(NewPasswordValue) || string.IsNullOrEmpty(ConfirmPasswordValue))
            {
                ErrorMessage = AppResx.ChangePasswordErrorMissingField;
                return false;
            }
            // The new and confirm values must be equal according to StringHelper.IsExactlyEqual.
            if (!StringHelper.IsExactlyEqual(NewPasswordValue, ConfirmPasswordValue))
            {
                ErrorMessage = AppResx.ChangePasswordErrorMismatchPassword;
                return false;
            }
            // Rejects a new password that equals the current one under the same comparison.
            if (StringHelper.IsExactlyEqual(NewPasswordValue, OriginalPasswordValue))
            {
                ErrorMessage = AppResx.ChangePasswordErrorReusingPassword;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disposing stops a pending timeout from firing, and setting the property to null turns
        /// IsLoadingVisible off, which re-enables the button. With nothing pending, the
        /// null-conditional skips Dispose and the property stays null.
        /// </summary>
        private void DisposeTimerSubscription()
        {
            ServerResponseTimerSubscription?.Dispose();
            ServerResponseTimerSubscription = null;
        }

        /// <summary>
        /// Only an explicit dispose clears the timer here. The base cleanup runs in either case.
        /// </summary>
        protected override void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                DisposeTimerSubscription();
            }
            base.Dispose(isCalledByUser);
        }

        /// <summary>
        /// Subscriptions are added to HiddenStateDisposables, and the chosen service is started
        /// only after its reply and status subscriptions exist.
        /// </summary>
        public override void OnViewVisible()
        {
            if (_settings.ChangePasswordServer == ConnectionInfoType.LocalArchitecture)
            {
                _mobilityService.PasswordUpdateResponseReceived.ObserveOn(_mainScheduler)
                .Subscribe(OnMobileChangePasswordReceived)
                .DisposeWith(HiddenStateDisposables);

                // A ServerDisconnected or ServerNotResponding status ends a pending request early
                // with the unable-to-send error. Status changes while nothing is pending are
                // ignored because IsLoadingVisible is false.
                _mobilityService.WhenAnyValue(x => x.ConnectionStatus)
                    .ObserveOn(_mainScheduler)
                    .Subscribe(x =>
                    {
                        if (IsLoadingVisible && x.IsOneOf(new[] { ConnectionStatuses.ServerDisconnected, ConnectionStatuses.ServerNotResponding }))
                        {
                            DisposeTimerSubscription();
                            ErrorMessage = AppResx.ErrorsUnableToSend;
                        }
                    })
                    .DisposeWith(HiddenStateDisposables);
                this._mobilityService.Start();
            }
            else
            {
                _notificationService.ChangePasswordResponseReceived
                .Subscribe(OnNotificationChangePasswordReceived)
                .DisposeWith(HiddenStateDisposables);

                _notificationService.ConnectionStatusChanged
                    .Subscribe(x =>
                    {
                        // Applies the same early-failure rule as the local branch, reading the
                        // value from the event's Status property.
                        if (IsLoadingVisible && x.Status.IsOneOf(new[] { ConnectionStatuses.ServerDisconnected, ConnectionStatuses.ServerNotResponding }))
                        {
                            DisposeTimerSubscription();
                            ErrorMessage = AppResx.ErrorsUnableToSend;
                        }
                    })
                    .DisposeWith(HiddenStateDisposables);
                this._notificationService.StartService(false);
            }
            
            base.OnViewVisible();
        }

        /// <summary>
        /// Stops whichever service OnViewVisible started, chosen by the same ChangePasswordServer
        /// test.
        /// </summary>
        public override void OnViewHidden()
        {
            if (_settings.ChangePasswordServer == ConnectionInfoType.LocalArchitecture)
            {
                _mobilityService.Stop();
            }
            else
            {
                _notificationService.StopService();
            }
            base.OnViewHidden();
        }

        /// <summary>
        /// Every reply first ends the pending state, so the button re-enables whatever the result.
        /// Success shows the snackbar and exits the view, and each known failure code maps to a
        /// fixed message.
        /// </summary>
        private void OnNotificationChangePasswordReceived(ChangePasswordResponse response)
        {
            DisposeTimerSubscription();
            switch (response.ResultCode)
            {
                case PasswordChangeResultCode.Success:
                    AlertHandler.ShowSnackbar(AppResx.ChangePasswordSuccess, SnackbarDelay);
                    NavigationMgr.ExitCurrentView();
                    break;
                case PasswordChangeResultCode.IncorrectOriginalPassword:
                    ErrorMessage = AppResx.ChangePasswordErrorIncorrectOriginalPass;
                    break;
                case PasswordChangeResultCode.InvalidNewPassword:
                    ErrorMessage = AppResx.ChangePasswordErrorInvalidNewPassword;
                    break;
                case PasswordChangeResultCode.CannotChangePassword:
                    ErrorMessage = AppResx.ChangePasswordErrorCannotChangePassword;
                    break;
                default:
                    // An unlisted code shows the server's ResultText when it has text and falls
                    // back to a generic message otherwise. For example, a null ResultText gives
                    // ErrorUnableToProcess.
                    ErrorMessage = string.IsNullOrEmpty(response.ResultText) ? AppResx.ErrorUnableToProcess : response.ResultText;
                    break;
            }
        }

        /// <summary>
        /// Uses the same code-to-message mapping as the notification handler. On success it also
        /// sets the auth manager's ShouldPasswordScreenDisplay to false and restarts the mobility
        /// connection before the snackbar and exit.
        /// </summary>
        private void OnMobileChangePasswordReceived(MobileChangePasswordResponse response)
        {
            DisposeTimerSubscription();
            switch (response.ResultCode)
            {
                case MobilePasswordChangeResultCode.Success:
                    _authMgr.ShouldPasswordScreenDisplay = false;
                    _mobilityService.Restart();
                    AlertHandler.ShowSnackbar(AppResx.ChangePasswordSuccess, SnackbarDelay);
                    NavigationMgr.ExitCurrentView();
                    break;
                case MobilePasswordChangeResultCode.IncorrectOriginalPassword:
                    ErrorMessage = AppResx.ChangePasswordErrorIncorrectOriginalPass;
                    break;
                case MobilePasswordChangeResultCode.InvalidNewPassword:
                    ErrorMessage = AppResx.ChangePasswordErrorInvalidNewPassword;
                    break;
                case MobilePasswordChangeResultCode.CannotChangePassword:
                    ErrorMessage = AppResx.ChangePasswordErrorCannotChangePassword;
                    break;
                default:
                    ErrorMessage = string.IsNullOrEmpty(response.ResultText) ? AppResx.ErrorUnableToProcess : response.ResultText;
                    break;
            }
        }
    }
}
