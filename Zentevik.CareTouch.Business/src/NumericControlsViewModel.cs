/*
 * Fetches the controls available for one numeric from a bed subscriber, lists them, and invokes
 * the one the user picks. The constructor subscribes to control replies and then requests the
 * controls at once, with a 5-second timeout timer running. The timer subscription is non-null
 * while waiting, which drives IsLoadingVisible. Once loading is false and the list is empty,
 * ViewClosed emits, whether the cause is a timeout, a permission error, a disconnect or a
 * dismissal. The bed subscriber handle is subscribed while the view is visible and unsubscribed
 * when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.CareEvent.DeviceCommunication;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    public class NumericControlsViewModel : BaseViewModel
    {
        private readonly MobileNumeric _numeric;
        private readonly ISingleBedSubscriberHandle _bedSubscriberHandle;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _taskScheduler;
        /// <summary>
        /// Backs ViewClosed; it is completed in Dispose.
        /// </summary>
        private readonly Subject<Unit> _viewClosedSubject;
        /// <summary>
        /// Snackbar duration in milliseconds for the permission error: 3000 is 3 seconds.
        /// </summary>
        private const int ErrorMessageDisplayTime = 3000;

        /// <summary>
        /// Non-null while waiting for the controls reply.
        /// </summary>
        [Reactive]
        private IDisposable ServerResponseTimerSubscription { get; set; }

        [Reactive]
        public List<MobileNumericControl> ControlsToDisplay { get; private set; }

        [ObservableAsProperty]
        public bool IsLoadingVisible { get; }

        public ReactiveCommand<MobileNumericControl, Unit> InvokeControlsCommand { get; }
        public IObservable<Unit> ViewClosed => _viewClosedSubject.AsObservable();

        public NumericControlsViewModel(NumericControlsArguments args) : this(args, MobilityConnectionService.Instance, RxApp.MainThreadScheduler, RxApp.TaskpoolScheduler) { }

        public NumericControlsViewModel(NumericControlsArguments args, MobilityConnectionService mobilityComm, IScheduler mainScheduler, IScheduler taskScheduler)
        {
            _viewClosedSubject = new Subject<Unit>();
           
            ControlsToDisplay = new List<MobileNumericControl>();
            _numeric = args.Numeric;
            _mainScheduler = mainScheduler;
            _taskScheduler = taskScheduler;
            _bedSubscriberHandle = mobilityComm.GetBedSubscriber(args.Subscription);

            // This subscription is set up before GetAvailableControls so the reply cannot be
            // missed; the reply is handled on the main scheduler.
            _bedSubscriberHandle.BedSubscriber.NumericControlsResponseReceived.ObserveOn(_mainScheduler)
                .Subscribe(OnNumericResponseReceived)
                .DisposeWith(Disposables);

            GetAvailableControls();

            this.WhenAnyValue(vm => vm.ServerResponseTimerSubscription)
                .Select(x => x != null)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsLoadingVisible, true)
                .DisposeWith(Disposables);

            // Example: loading false with Count 0 combines to false, so ViewClosed emits. Loading
            // true, or any control in the list, keeps the view open.
            this.WhenAnyValue(vm => vm.IsLoadingVisible, vm => vm.ControlsToDisplay, (loading, controls) => loading || controls.Count != 0)
                .Where(x => x == false)
                .ObserveOn(_mainScheduler)
                .Subscribe(x =>
                {
                    _viewClosedSubject.OnNext(Unit.Default);
                }).DisposeWith(Disposables);

            // Follows the connection status through the handle's subscriber and mobility service,
            // so a disconnect can cancel a pending request.
            this.WhenAnyValue(x => x._bedSubscriberHandle.BedSubscriber.MobilityService.ConnectionStatus)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnConnectionStatusChanged)
                .DisposeWith(Disposables);

            // The command can run only while IsViewVisible is true.
            InvokeControlsCommand = ReactiveCommand.Create((MobileNumericControl numericInvoke) =>
            {
                return InvokeNumericControlImpl(numericInvoke);
            }, this.WhenAnyValue(x => x.IsViewVisible));

        }

        public void GetAvailableControls()
        {
            // On a 5000 ms timeout the alert is shown and loading is cleared; with an empty list,
            // that closes the view.
            ServerResponseTimerSubscription = Observable.Timer(TimeSpan.FromMilliseconds(5000), _taskScheduler)
                .ObserveOn(_mainScheduler)
                .Subscribe(x =>
                {
                    DisposeTimerSubscription();
                    AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsNoResponse, "", null);
                });

            Observable.Start(() =>
            {
                _bedSubscriberHandle.BedSubscriber.GetAvailableNumericControls(_numeric.Id.ToString());
            }, _taskScheduler);
        }

        public void DismissControlsPopup()
        {
            DisposeTimerSubscription();

            // With loading already cleared, assigning the empty list triggers the close check, so
            // dismissing a filled popup emits ViewClosed.
            if (ControlsToDisplay.Count > 0)
            {
                ControlsToDisplay = new List<MobileNumericControl>();
            }
        }

        private Unit InvokeNumericControlImpl(MobileNumericControl control)
        {
            List<MobileNumericAction> actions = new List<MobileNumericAction>();
            // Sends one action for the chosen control with the Main limit type; the command
            // returns without waiting for any reply.
            MobileNumericAction action = new MobileNumericAction
            {
                ControlId = control.ControlId,
                LimitType = MobileNumericControlLimitTypes.Main
            };
            actions.Add(action);
            _bedSubscriberHandle.BedSubscriber.InvokeNumericControl(_numeric.Id.ToString(),actions);
            return Unit.Default;
        }

        public override void OnViewVisible()
        {
            _bedSubscriberHandle.Subscribe();
        }

        public override void OnViewHidden()
        {
            _bedSubscriberHandle.Unsubscribe();
        }

        private void OnNumericResponseReceived(MobileNumericControlsResponse response)
        {
            // Any reply ends the wait, whatever its result.
            DisposeTimerSubscription();
            
            if (response.Result.ResultCode == MobileResultCodes.UserHasNoRemoteControlsInvokePermission)
            {
                AlertHandler.ShowSnackbar(AppResx.ErrorsUserHasNoRemoteControlsInvokePermission, ErrorMessageDisplayTime);
                ControlsToDisplay = new List<MobileNumericControl>();                
            }
            else if (response.Result.ResultCode == MobileResultCodes.Success)
            {
                // Result codes other than the two checked here leave the list as it was.
                ControlsToDisplay = response.Controls;
            }
            
        }

        private void OnConnectionStatusChanged(ConnectionStatuses status)
        {
            // Reports only when a request is pending; -1 is passed as the snackbar display time.
            if (status.IsOneOf(ConnectionStatuses.Disconnected, ConnectionStatuses.Disconnecting) &&
                ServerResponseTimerSubscription != null)
            {
                DisposeTimerSubscription();
                AlertHandler.ShowSnackbar(AppResx.ErrorsUnableToSend, -1);
            }
        }

        private void DisposeTimerSubscription()
        {
            // The null-conditional lets this run again after the timer is already cleared.
            ServerResponseTimerSubscription?.Dispose();
            ServerResponseTimerSubscription = null;
        }

        protected override void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                _bedSubscriberHandle.Dispose();
                // Completing the subject sends completion to every ViewClosed subscriber.
                _viewClosedSubject.OnCompleted();
                DisposeTimerSubscription();
            }
            base.Dispose(isCalledByUser);
        }
    }
}
