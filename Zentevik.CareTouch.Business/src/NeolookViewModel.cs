/*
 * Asks the communication service for a Neolook video URL for the bed in the view arguments, then
 * opens that URL through navigation or shows an error text. The launch command clears any old
 * error. If the service is running, it starts an 8-second timeout timer and sends the request on
 * the task scheduler. The timer subscription is non-null only while a reply is pending, and that
 * state drives both the loading indicator and the launch button. A matching reply, a disconnect or
 * the timeout each cancel the timer and set the outcome. The reply and connection handlers are
 * attached in OnViewVisible.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using System.Reactive;
using System.Reactive.Disposables;
using Zentevik.Platform;
using System.Reactive.Concurrency;

namespace Zentevik.CareTouch.Business
{
    public class NeolookViewModel : BaseViewModel
    {
        private readonly CareTouchCommunicationService _commService;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _taskScheduler;
        /// <summary>
        /// The same text is sent as the request id and checked on each reply, so replies carrying
        /// any other id are ignored.
        /// </summary>
        private const string NeolookVideoGetRequest = "NeolookVideoGetRequest";
        /// <summary>
        /// Timeout in milliseconds: 8000 ms is 8 seconds before ErrorsNoResponse is shown.
        /// </summary>
        private const int ResponseTimeout = 8000;

        #region Properties

        public string WarningText { get; }

        public string LaunchButtonText { get; }

        [ObservableAsProperty]
        public bool IsLaunchButtonVisible { get; }

        public ReactiveCommand<Unit, Unit> NeolookLaunchCommand { get; }

        [ObservableAsProperty]
        public bool IsLoadingIndicatorVisible { get; }

        /// <summary>
        /// Non-null exactly while a request is waiting for its reply; both visibility properties
        /// below are derived from this one value.
        /// </summary>
        [Reactive]
        private IDisposable TimerSubscription { get; set; }

        [Reactive]
        public string ErrorMessage { get; private set; }

        #endregion Properties

        public SinglePatientViewArguments Settings { get; }

        public NeolookViewModel(SinglePatientViewArguments viewArguments) : this(viewArguments, CareTouchCommunicationService.Instance, RxApp.MainThreadScheduler, RxApp.TaskpoolScheduler) { }

        public NeolookViewModel(SinglePatientViewArguments viewArguments, CareTouchCommunicationService commService, IScheduler mainScheduler, IScheduler taskScheduler)
        {
            WarningText = AppResx.NeolookWarningText;
            LaunchButtonText = AppResx.NeolookLaunchText;
            ErrorMessage = string.Empty;

            Settings = viewArguments;
            _commService = commService;
            _mainScheduler = mainScheduler;
            _taskScheduler = taskScheduler;

            // When the service is not running, the command only clears ErrorMessage and sends
            // nothing.
            NeolookLaunchCommand = ReactiveCommand.Create(() =>
            {
                return LaunchNeolookImpl();
            });

            // Example: assigning the timer makes the indicator true and the launch button false;
            // setting it back to null reverses both.
            this.WhenAnyValue(vm => vm.TimerSubscription)
                .Select(x => x != null)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsLoadingIndicatorVisible)
                .DisposeWith(Disposables);

            this.WhenAnyValue(x => x.IsLoadingIndicatorVisible)
                .Select(x => !x)
                .ToPropertyEx(this, x => x.IsLaunchButtonVisible)
                .DisposeWith(Disposables);
        }

        public override void OnViewVisible()
        {
            // These handlers are added to HiddenStateDisposables, not Disposables, so they are
            // tied to that collection's lifetime.
            _commService.NeolookVideoResponseReceived.Subscribe(OnNeolookResponseReceieved).DisposeWith(HiddenStateDisposables);
            _commService.ConnectionStatusChanged.Subscribe(OnConnectionStatusChanged).DisposeWith(HiddenStateDisposables);
        }

        private void OnConnectionStatusChanged(ConnectionUpdateArgs args)
        {
            // Acts only while a request is pending; a disconnect with nothing pending leaves
            // ErrorMessage unchanged.
            if(IsLoadingIndicatorVisible && args.Status == ConnectionStatuses.Disconnected)
            {
                DisposeTimerSubscription();
                ErrorMessage = AppResx.ErrorsUnableToSend;
            }
        }

        private void DisposeTimerSubscription()
        {
            // The timeout, reply, disconnect and Dispose paths all call this; only the first call
            // disposes, and later calls find null.
            if (TimerSubscription != null)
            {
                TimerSubscription.Dispose();
                TimerSubscription = null;
            }
        }

        protected override void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                DisposeTimerSubscription();
            }
            base.Dispose(isCalledByUser);
        }

        private void OnNeolookResponseReceieved(NeolookVideoResponse response)
        {
            // A reply with another id returns here and leaves any pending timer running.
            if (response.RequestId.IsEqual(NeolookVideoGetRequest))
            {
                // The timer is cancelled first so a late timeout cannot overwrite the outcome set
                // below.
                DisposeTimerSubscription();

                switch (response.Result)
                {
                    case NeolookResultCode.Success:
                        // On success ErrorMessage stays empty unless the navigation call returns
                        // false.
                        if (NavigationMgr.DisplayNeolookWebpage(response.NeolookUrl) == false)
                        {
                            ErrorMessage = AppResx.ApplicationError;
                        }
                        return;
                    case NeolookResultCode.NeolookNotReachable:
                        ErrorMessage = AppResx.ErrorNeolookNotReachable;
                        return;
                    case NeolookResultCode.NeolookCameraNotAvailable:
                        ErrorMessage = AppResx.ErrorNeolookCameraNotAvailable;
                        return;
                    case NeolookResultCode.NeolookAuthenticationError:
                        ErrorMessage = AppResx.ErrorNeolookAuthenticationError;
                        return;
                    case NeolookResultCode.NoMatchingBed:
                        ErrorMessage = AppResx.ErrorNeolookNoMatchingBed;
                        return;
                }
                // Reached only for result codes not listed in the switch.
                ErrorMessage = AppResx.ApplicationUnknownResponse;
            }
        }

        private Unit LaunchNeolookImpl()
        {
            ErrorMessage = string.Empty;
            if (_commService.IsRunning)
            {
                // The timer is assigned before the request is sent, so the pending state already
                // exists when a reply arrives; the expiry is moved to the main scheduler before
                // the error is set.
                TimerSubscription = Observable.Timer(TimeSpan.FromMilliseconds(ResponseTimeout), _taskScheduler)
                    .ObserveOn(_mainScheduler)
                    .Subscribe(x =>
                    {
                        DisposeTimerSubscription();
                        ErrorMessage = AppResx.ErrorsNoResponse;
                    });
                // The type is fully qualified because the constant NeolookVideoGetRequest shadows
                // the type name inside this class.
                global::CareEvent.EventCommunication.Model.NeolookVideoGetRequest request = new global::CareEvent.EventCommunication.Model.NeolookVideoGetRequest()
                {
                    RequestId = NeolookVideoGetRequest,
                    BedLabel = Settings.BedInfo.BedLabel,
                    InstitutionName = Settings.BedInfo.InstitutionName
                };

                // The send runs on the task scheduler and is not awaited; its outcome reaches the
                // view model only through the reply handler or the timeout.
                Observable.Start(() =>
                {
                    _commService.SendMessage(request);
                }, _taskScheduler);
            }
            return Unit.Default;
        }
    }
}
