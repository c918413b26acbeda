/*
 * Backs an alerts dialog for one bed by mirroring the bed subscriber's alerts, patient info and
 * connection state into bindable properties on the main scheduler. It also sends alarm
 * acknowledgements and alarm-detail requests. Acknowledging starts a 5-second timer, and whether
 * that timer's subscription is set stands for "waiting for the server"; the progress bar and the
 * acknowledge button's visibility both follow it. The timer is cleared by a failed response, a
 * lost connection, alarms going inactive, its own expiry or disposal. Detail replies that match
 * the request ID are pushed to EventDetailsToDisplay.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareEvent.DeviceCommunication;
using CareEvent.EventCommunication.Model;

using GenericRequest = CareEvent.EventCommunication.Model.GenericRequest;
using GenericRequestTypes = CareEvent.EventCommunication.Model.GenericRequestTypes;
using Unit = System.Reactive.Unit;

namespace Zentevik.CareTouch.Business
{
	public class AlertsDialogViewModel : BaseViewModel
	{
		private readonly AlertService _alertService = new AlertService();
		private readonly CareTouchCommunicationService _commService;
		private readonly SingleBedSubscriber _bedSubscriber;
		private readonly LocalizationMgr _localize;
		private readonly IScheduler _mainScheduler;
		private readonly IScheduler _taskScheduler;
		private readonly bool _displayAcknowledgeButton;
		private readonly Subject<EventDetailsPopupArguments> _eventToDisplay = new Subject<EventDetailsPopupArguments>();

		/// <summary>
		/// Non-null means an acknowledge is pending; being reactive lets IsProgressBarVisible and
		/// the connection handler react when it is set or cleared.
		/// </summary>
		[ReactiveAttribute]
		private IDisposable ServerResponseTimerSubscription { get; set; }

		public AlertsDialogViewModel(SingleBedSubscriber bedSubscriber, bool displayAcknowledgeButton)
			: this(bedSubscriber,
					displayAcknowledgeButton,
					RxApp.MainThreadScheduler,
					RxApp.TaskpoolScheduler,
					CareTouchCommunicationService.Instance,
					LocalizationMgr.Instance)
		{
		}

		/// <summary>
		/// Takes schedulers and services so they can be supplied from outside; the other
		/// constructor passes the RxApp schedulers and the shared instances. Every subscription is
		/// added to Disposables so it ends with the view model.
		/// </summary>
		public AlertsDialogViewModel(SingleBedSubscriber bedSubscriber,
			bool displayAcknowledgeButton,
			IScheduler mainScheduler,
			IScheduler taskScheduler,
			CareTouchCommunicationService commService,
			LocalizationMgr localize)
		{
			_commService = commService;
			_displayAcknowledgeButton = displayAcknowledgeButton;
			_bedSubscriber = bedSubscriber;
			_mainScheduler = mainScheduler;
			_taskScheduler = taskScheduler;
			_localize = localize;

			_commService.EventInfoReceived
				.Subscribe(OnEventInfoReceived)
				.DisposeWith(Disposables);

			_bedSubscriber.AcknowledgeResponseReceived
				.Subscribe(OnAcknowledgeResponseReceived)
				.DisposeWith(Disposables);

			// The button shows only when the constructor flag is set, no acknowledge is pending
			// and PicVersion is at least 3.4; for example, version 3.3 hides it even with the flag
			// true.
			this.WhenAnyValue(vm => vm._bedSubscriber.MobilityService.PicVersion, vm => vm.IsProgressBarVisible,
				(version, isProgressVisible) => _displayAcknowledgeButton && !isProgressVisible && version >= 3.4)
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.IsAcknowledgeButtonVisible)
				.DisposeWith(Disposables);

			// Acts only while a timer is pending: dropping the timer first keeps the no-response
			// alert from also firing, and the unable-to-send error is shown instead.
			this.WhenAnyValue(vm => vm._bedSubscriber.MobilityService.ConnectionStatus)
				.Where(x => x.IsOneOf(ConnectionStatuses.NoConnection, ConnectionStatuses.ServerUnreachable) && ServerResponseTimerSubscription != null)
				.Subscribe(x =>
				{
					DisposeTimerSubscription();
					AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsUnableToSend, "", null);
				})
				.DisposeWith(Disposables);

			this.WhenAnyValue(vm => vm.ServerResponseTimerSubscription)
				.Select(x => ServerResponseTimerSubscription != null)
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.IsProgressBarVisible)
				.DisposeWith(Disposables);

			this.WhenAnyValue(vm => vm._bedSubscriber.LastPatientUpdate)
				.Where(x => x != null)
				.Select(patientUpdate => MobilityServerMessageHelper.GetPatientInfoString(patientUpdate, null))
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.PatientInfoString, string.Empty)
				.DisposeWith(Disposables);

			this.WhenAnyValue(vm => vm._bedSubscriber.CurrentAlerts)
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.CurrentAlerts, new MobileAlertList())
				.DisposeWith(Disposables);

			// Recomputed only when CurrentAlerts changes; HasActiveAlarms is read at that moment
			// rather than observed itself.
			this.WhenAnyValue(
				vm => vm._bedSubscriber.CurrentAlerts)
				.Select(x => _bedSubscriber.HasActiveAlarms)
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.IsAcknowledgeButtonActive)
				.DisposeWith(Disposables);

			// Once no alarms are active, the pending acknowledge counts as done, so the timer ends
			// and the progress bar hides.
			this.WhenAnyValue(vm => vm.IsAcknowledgeButtonActive)
				.Where(x => !x)
				.Subscribe(x => DisposeTimerSubscription())
				.DisposeWith(Disposables);

			AcknowledgeAlarmsCommand = ReactiveCommand.Create(AcknowledgeAlarmsImpl);
			// The can-execute observable emits IsRunning once, at construction, so
			// GetAlarmSnippetImpl checks IsRunning again before sending.
			GetAlarmSnippet = ReactiveCommand.Create<Guid, Unit>(GetAlarmSnippetImpl, Observable.Return(_commService.IsRunning));
		}

		[ObservableAsProperty]
		public string PatientInfoString { get; }

		[ObservableAsProperty]
		public bool IsAcknowledgeButtonActive { get; }

		[ObservableAsProperty]
		public bool IsAcknowledgeButtonVisible { get; }

		[ObservableAsProperty]
		public bool IsProgressBarVisible { get; }

		[ObservableAsProperty]
		public MobileAlertList CurrentAlerts { get; }

		public IObservable<EventDetailsPopupArguments> EventDetailsToDisplay { get { return _eventToDisplay; } }

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AcknowledgeAlarmsCommand { get; }
		public ReactiveCommand<Guid, Unit> GetAlarmSnippet { get; }
		public string ApplicationClose { get { return AppResx.ApplicationClose; } }

		public AlertItemViewModel CreateAlertViewModel(MobileAlert alert)
		{
			return new AlertItemViewModel(alert, _alertService, _localize);
		}

		/// <summary>
		/// Any non-success result ends the wait, while success leaves the timer until the alarms go
		/// inactive; only NoPermission gets its own alert.
		/// </summary>
		void OnAcknowledgeResponseReceived(MobileAcknowledgeAlarmResponse response)
		{
			if (response.Result.ResultCode != MobileResultCodes.Success)
			{
				DisposeTimerSubscription();
			}

			if (response.Result.ResultCode == MobileResultCodes.NoPermission)
			{
				AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsUserHasNoPermission, "", null);
			}
		}

		private void AcknowledgeAlarmsImpl()
		{
			// use ServerResponseTimerSubscription to detect acknowledge is successful or not, not a proper way, but the only way currently
			// has to be implemented in ViewModel since it work on UI

			ServerResponseTimerSubscription = Observable.Timer(TimeSpan.FromMilliseconds(5000), _taskScheduler)
				.ObserveOn(_mainScheduler)
				.Subscribe(x =>
				{
					DisposeTimerSubscription();
					AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsNoResponse, "", null);
				});

			// Runs after the timer is set, so the progress bar is already showing while the
			// acknowledge is in flight.
			Observable.Start(_bedSubscriber.AcknowledgeAlarms, _taskScheduler);
		}

		private Unit GetAlarmSnippetImpl(Guid alarmId)
		{
			if (_commService.IsRunning)
			{
				// This request ID must match the string checked in OnEventInfoReceived, or replies
				// will never reach the popup.
				GenericRequest request = new GenericRequest("GetAlarmFullDetailsRequest", GenericRequestTypes.EventDetails);
				request.Id = alarmId;
				_commService.SendMessage(request);
			}

			return Unit.Default;
		}

		protected override void Dispose(bool isCalledByUser)
		{
			// The timer is disposed only on explicit disposal, before the base class disposal
			// runs.
			if (isCalledByUser)
				DisposeTimerSubscription();

			base.Dispose(isCalledByUser);
		}

		void OnEventInfoReceived(EventInfo eventInfo)
		{
			if (eventInfo.RequestId.IsEqual("GetAlarmFullDetailsRequest"))
			{
				EventDetailsPopupArguments arg = new EventDetailsPopupArguments();
				arg.EventToDisplay = eventInfo;
				// The reply is shown without actions and flagged as user-selected.
				arg.DisplayActions = false;
				arg.IsUserSelected = true;
				_eventToDisplay.OnNext(arg);
			}
		}

		private void DisposeTimerSubscription()
		{
			ServerResponseTimerSubscription?.Dispose();
			// Setting null is what hides the progress bar and disarms the connection handler; it
			// also makes repeat calls harmless.
			ServerResponseTimerSubscription = null;
		}
	}
}
