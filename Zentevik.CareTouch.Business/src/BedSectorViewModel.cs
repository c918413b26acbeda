/*
 * Drives one bed tile in a ward display. Constructor pipelines derive the visibility flags and
 * caregiver-role text from the view model's own properties and the shared mobility connection.
 * SetBedSubscriber attaches a bed feed and pushes alarm, patient and prioritised status text onto
 * the main scheduler, and it can be called again to swap or detach the feed. The click command
 * picks the patient screen or the live data screen depending on whether the communication service
 * is running.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using static Zentevik.CareTouch.Business.Resources.Resx.AppResx;

using RxnativeIScheduler = System.Reactive.Concurrency.IScheduler;

namespace Zentevik.CareTouch.Business
{
	using static MobilityServerMessageHelper;

	public class BedSectorViewModel : BaseViewModel
	{
		#region Private Variables

		/// <summary>
		/// Every derived value is marshalled onto this scheduler before it reaches a bound
		/// property.
		/// </summary>
		readonly RxnativeIScheduler _mainScheduler;
		readonly CareTouchCommunicationService _commService;
		readonly MobilityConnectionService _mobilityConnection;

		/// <summary>
		/// Holds only the subscriptions made by SetBedSubscriber, so they can be dropped on each
		/// swap while the constructor's pipelines, kept in the base Disposables, stay alive.
		/// </summary>
		readonly System.Reactive.Disposables.CompositeDisposable _subscriberDisposables = new System.Reactive.Disposables.CompositeDisposable();

		#endregion

		protected override void Dispose(bool isCalledByUser)
		{
			// Once this collection is disposed, repeat calls return here before reaching the base
			// class.
			if(_subscriberDisposables.IsDisposed)
			{
				return;
			}

			// On the finalizer path the subscription collection is left alone.
			if(isCalledByUser)
			{
				_subscriberDisposables.Dispose();
			}

			base.Dispose(isCalledByUser);
		}

		#region Helper Properties

		#region Command Visibility

		[ObservableAsProperty]
		public bool AreNumericsVisible { get; }

		[ObservableAsProperty]
		public string CaregiverRoles { get; }

		[ObservableAsProperty]
		public bool IsCaregiverRolesVisible { get; }

		[ObservableAsProperty]
		public bool IsStatusTextVisible { get; }

		#endregion
		#endregion

		#region ViewModel Properties

		[Reactive]
		public string StatusTextString { get; private set; } = string.Empty;

		[Reactive]
		public string PatientInfoString { get; private set; } = string.Empty;

		[Reactive]
		public bool HasActiveAlarms { get; private set; } = false;

		[Reactive]
		public EventLocation Location { get; set; } = null;

		[Reactive]
		public BedSectorDisplayType DisplayType { get; set; } = BedSectorDisplayType.Uninitialized;

		#endregion

		#region ReactiveCommands

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> BedSectorClickedCommand { get; }

		#endregion

		#region Bed Data Subscriptions

		public SingleBedSubscriber BedSubscriber { get; private set; } = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Uses the app main-thread scheduler and the shared service singletons, then chains to the
		/// full constructor.
		/// </summary>
		public BedSectorViewModel(
			BedSectorDisplayType initialDisplayType = BedSectorDisplayType.Uninitialized) : 
			this(
				initialDisplayType, 
				RxApp.MainThreadScheduler,
				CareTouchCommunicationService.Instance,
				MobilityConnectionService.Instance)
		{
		}

		/// <summary>
		/// Chains to the full constructor with an uninitialized display type.
		/// </summary>
		public BedSectorViewModel(
			RxnativeIScheduler mainScheduler,
			CareTouchCommunicationService commService,
			MobilityConnectionService mobilityConnection) : this(BedSectorDisplayType.Uninitialized, mainScheduler, commService, mobilityConnection)
		{
		}

		public BedSectorViewModel(
			BedSectorDisplayType initialDisplayType, 
			RxnativeIScheduler mainScheduler, 
			CareTouchCommunicationService commService, 
			MobilityConnectionService mobilityConnection)
		{
			_mainScheduler = mainScheduler;
			_commService = commService;
			_mobilityConnection = mobilityConnection;

			DisplayType = initialDisplayType;
			#region Command Visibility

			// Numerics show only in profile view while a mobility connection exists. The seed
			// value checks the display type alone, so it can read true until the first combined
			// value arrives.
			this
				.WhenAnyValue(
					vm => vm.DisplayType,
					vm => vm._mobilityConnection.DoesMobilityConnectionExist,
					(displayType, mobilityExists) => mobilityExists && displayType == BedSectorDisplayType.ProfileView)
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(
					this,
					vm => vm.AreNumericsVisible,
					DisplayType == BedSectorDisplayType.ProfileView)
				.DisposeWith(Disposables);

			// Send an event for every text change, but we only want to show non-empty text
			this
				.WhenAnyValue(vm => vm.StatusTextString)
				.Select(statusText => !string.IsNullOrEmpty(statusText))
				.ToPropertyEx(this, x => x.IsStatusTextVisible)
				.DisposeWith(Disposables);

			// Null locations are filtered out, so clearing Location keeps the previous role text
			// rather than blanking it. Role names are joined with three spaces.
			this
				.WhenAnyValue(vm => vm.Location)
				.Where(x => x != null)
				.Select(location => StringHelper.Join("   ", location.RoleNames))
				.ObserveOn(_mainScheduler)
				.ToPropertyEx(this, x => x.CaregiverRoles, string.Empty)
				.DisposeWith(Disposables);

			// This flag is computed without ObserveOn, so it follows whichever thread sets
			// CaregiverRoles.
			this
				.WhenAnyValue(vm => vm.CaregiverRoles)
				.Select(rolesText => !string.IsNullOrEmpty(rolesText))
				.ToPropertyEx(this, x => x.IsCaregiverRolesVisible)
				.DisposeWith(Disposables);
			#endregion
			#region Bed Sector Click Event Command
			// Does nothing until a bed subscriber is attached.
			BedSectorClickedCommand = ReactiveCommand.Create(
				() =>
				{
					if (BedSubscriber == null) return;

					// When the communication service runs, a Location is required because the
					// patient id, display name and mobile label all come from it. Otherwise only
					// the subscription info is needed for the live view.
					if (_commService.IsRunning)
					{
						var loc = Location;
						if(loc == null)
						{
							return;
						}

						var launchArgs = new SinglePatientViewArguments
						{
							InitialSelectedTab = SinglePatientViewTabs.Alarms,
							BedInfo = BedSubscriber.SubscriptionInfo,
							PatientId = loc.Patient.PatientId
						};

						launchArgs.BedInfo.MobileBedLabel = loc.MobileLabel;
						launchArgs.PatientDisplayName = loc.Patient.DisplayName;

						NavigationMgr.DisplaySinglePatientViewScreen(launchArgs);
					}
					else
					{
						var launchArgs = new LiveDataViewArguments
						{
							SubscriptionInfo = BedSubscriber.SubscriptionInfo
						};

						NavigationMgr.DisplayLiveViewScreen(launchArgs);
					}
				});
			#endregion
		}
		#endregion Constructors

		#region Setters for Properties

		public void SetBedSubscriber(SingleBedSubscriber bedSubscriber)
		{
			// Disposes the previous subscriber's subscriptions before replacing it, so the old
			// feed stops updating this tile.
			_subscriberDisposables.Clear();
			BedSubscriber = bedSubscriber;

			// A null subscriber leaves the alarm, patient and status properties at their last
			// values.
			if(BedSubscriber == null) return;

			#region Main Status Info

			this
				.WhenAnyValue(vm => vm.BedSubscriber.HasActiveAlarms)
				.ObserveOn(_mainScheduler)
				.Subscribe(value =>
				{
					HasActiveAlarms = value;
				}).DisposeWith(_subscriberDisposables);

			this
				.WhenAnyValue(
					vm => vm.BedSubscriber.LastPatientUpdate,
					vm => vm.Location,
					GetPatientInfoString)
				.ObserveOn(_mainScheduler)
				.Subscribe(x =>
				{
					PatientInfoString = x;
				}).DisposeWith(_subscriberDisposables);

			// Any change to the bed feed or the connection state re-evaluates the status text.
			this
				.WhenAnyValue(
					x => x.BedSubscriber.LastPatientUpdate,
					x => x._mobilityConnection.ConnectionStatus,
					x => x._mobilityConnection.DoesMobilityConnectionExist,
					x => x._mobilityConnection.AuthenticationResult,
					x => x._mobilityConnection.IsSslError,
					x => x.BedSubscriber.IsBedNotFound,
					x => x._mobilityConnection.PicVersion,
					x => x.BedSubscriber.NumberOfNumericsManaged,
					(patientUpdate, connectionStatus, mobilityConnExists, authResult, isSslError, isBedError, picVersion, numericCount) =>
					{
						// Any result code other than Uninitialized or Success counts as an
						// authentication error.
						var isAuthError = !ComparisonHelper.IsOneOf(
							authResult.ResultCode,
							new[] { MobileResultCodes.Uninitialized, MobileResultCodes.Success });

						// The checks run in priority order and the first match wins: SSL,
						// authentication, client version, bed not found, lost connection,
						// equipment status, then bed status.
						if(isSslError)
						{
							return ErrorSllPolicyShort;
						}

						if(isAuthError)
						{
							return ErrorUsernamePasswordMisconfigurationSimple;
						}

						// Compares whole parts only, so picVersion 4.1 (floor 4, above 3) returns
						// the too-old message, while 3.9 (floor 3) does not.
						if(Math.Floor(3.6) < Math.Floor(picVersion))
						{
							return ErrorsClientTooOld;
						}

						// A missing bed is reported only while connected, so connection problems
						// fall through to the check below.
						if(isBedError && connectionStatus == ConnectionStatuses.Connected)
						{
							return string.Format(ErrorsLocationNotFound, BedSubscriber.SubscriptionInfo.BedLabel);
						}

						// Anything other than Connected or Connecting counts as no connection, but
						// only when a mobility connection exists.
						if(!ComparisonHelper.IsOneOf(
							connectionStatus,
							new[] { ConnectionStatuses.Connected, ConnectionStatuses.Connecting }) && mobilityConnExists)
						{
							return PatientViewAcitivtyNoConnection;
						}

						if(patientUpdate != null)
						{
							var equipment = patientUpdate.Patient.Equipment;
							// Equipment status is shown only when there is no numeric value for
							// this bed, meaning numericCount is 0.
							if(equipment.Status.Value != MobileEquipmentStates.None
								&& !string.IsNullOrEmpty(equipment.Status.DisplayValue)
								&& numericCount == 0)
							{
								return equipment.Status.DisplayValue;
							}

							var bedStatus = patientUpdate.Patient.Bed.Status;
							if(bedStatus.Value != MobileBedStates.None && !string.IsNullOrEmpty(bedStatus.DisplayValue))
							{
								return bedStatus.DisplayValue;
							}
						}

						// Empty text also makes IsStatusTextVisible false.
						return string.Empty;
					})
				.ObserveOn(_mainScheduler)
				.Subscribe(x =>
				{
					StatusTextString = x;
				}).DisposeWith(_subscriberDisposables);
			#endregion
		}
		#endregion Setters for Properties
		#region Local Methods
		/// <summary>
		/// Method to use when a bed is launched
		/// </summary>
		void OnBedSelected()
		{
			//If the patient does not have a location, then we do nothing. Patients, when 
			//they are placed in a Location, are sent the AdmitEvent informing all Care Givers 
			//of their Location. Before the AdmitEvent, there is no Location.
			if(BedSubscriber == null) return;

			// The navigation branches here match those of BedSectorClickedCommand.
			if(_commService.IsRunning)
			{
				var loc = Location;
				if(loc == null)
				{
					return;
				}

				var launchArgs = new SinglePatientViewArguments
				{
					InitialSelectedTab = SinglePatientViewTabs.Alarms,
					BedInfo = BedSubscriber.SubscriptionInfo,
					PatientId = loc.Patient.PatientId
				};

				launchArgs.BedInfo.MobileBedLabel = loc.MobileLabel;
				launchArgs.PatientDisplayName = loc.Patient.DisplayName;

				NavigationMgr.DisplaySinglePatientViewScreen(launchArgs);
			}
			else
			{
				var launchArgs = new LiveDataViewArguments
				{
					SubscriptionInfo = BedSubscriber.SubscriptionInfo
				};

				NavigationMgr.DisplayLiveViewScreen(launchArgs);
			}
			return;
		}

		#endregion
	}
}
