/*
 * Drives a single bed's live data screen. Properties of a bed subscriber and its mobility service
 * are turned into a patient info string, an alarm flag, save-button visibility and a prioritized
 * status message, each delivered on the main scheduler. An inactivity timeout is modelled as a
 * subject of interval observables flattened with Switch, so only the most recently pushed
 * countdown can fire, and firing exits the view. OnViewVisible subscribes the bed handle and
 * starts the countdown, and OnViewHidden unsubscribes and stops it. SetFrozenWaves records the
 * newest sequence and time from paused waves, and the save command prefers those over live values.
 */
using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    public class PatientLiveDataViewModel : BaseViewModel
    {
        /// <summary>
        /// Scheduler that every property feeding the UI is observed on, and that timeout emissions
        /// are marshalled to before navigating.
        /// </summary>
        readonly IScheduler _mainScheduler;
        /// <summary>
        /// Scheduler the timeout intervals run on, so countdowns do not tie up the main thread.
        /// </summary>
        readonly IScheduler _taskScheduler;
        readonly LiveDataViewArguments _viewArgs;
        readonly ISingleBedSubscriberHandle _subscriberHandle;
        readonly SingleBedSubscriber _bedSubscriber;
        readonly ApplicationState _appState;
        /// <summary>
        /// Each pushed observable replaces the previous countdown through Switch in the
        /// constructor; pushing Observable.Never stops the countdown without completing the stream.
        /// </summary>
        readonly Subject<IObservable<long>> _timeoutSubject = new Subject<IObservable<long>>();

        /// <summary>
        /// Holds DateTimeOffset.MinValue whenever no frozen waves are recorded; it is paired with
        /// FrozenWavesSequence.
        /// </summary>
        [Reactive]
        DateTimeOffset FrozenWavesDateTime { get; set; } = DateTimeOffset.MinValue;

        /// <summary>
        /// Zero means "no frozen waves", which makes OnSaveWavestripClicked fall back to live
        /// subscriber values; only SetFrozenWaves changes it.
        /// </summary>
        [Reactive]
        ulong FrozenWavesSequence { get; set; }

        /// <summary>
        /// Recomputed whenever FrozenWavesSequence changes, from the subscriber's patient update at
        /// that moment, so it records who was shown when the waves were frozen.
        /// </summary>
        [ObservableAsProperty]
        string FrozenWavesPatientId { get; }

        /// <summary>
        /// Zero disables the timeout. Otherwise the interval's first tick comes one full period
        /// later, so 5 minutes exits the view after 5 minutes unless a later call restarts the
        /// countdown.
        /// </summary>
        void SetScreenTimeout(ushort minutes)
        {
            if (minutes == 0)
            {
                _timeoutSubject.OnNext(Observable.Never<long>());
            }
            else
            {
                _timeoutSubject.OnNext(Observable.Interval(TimeSpan.FromMinutes(minutes), _taskScheduler));
            }
        }

        /// <summary>
        /// Uses the frozen timestamp, patient id and sequence when waves are frozen, and otherwise
        /// the subscriber's current live values, so the saved strip matches what the user sees.
        /// </summary>
        void OnSaveWavestripClicked()
        {
            DateTimeOffset date;
            string patientId;
            ulong sequence;

            if (FrozenWavesSequence == 0)
            {
                date = _bedSubscriber.CurrentPhysioDateTime;
                patientId = _bedSubscriber.LastPatientUpdate.Patient.Info.Id;
                sequence = _bedSubscriber.CurrentSequenceId;
            }
            else
            {
                date = FrozenWavesDateTime;
                patientId = FrozenWavesPatientId;
                sequence = FrozenWavesSequence;
            }

            var args = new SaveWavestripArguments
            {
                DefaultTitle = AppResx.SaveWavestripDefaultTitle,
                Timestamp = date,
                Sequence = sequence,
                PatientId = patientId,
            };

            NavigationMgr.DisplaySaveWavestripScreen(args);
        }

        [ObservableAsProperty]
        public string PatientInfoString { get; }

        [ObservableAsProperty]
        public bool IsSaveButtonVisible { get; }

        [ObservableAsProperty]
        public bool IsStatusTextVisible { get; }

        [ObservableAsProperty]
        public string StatusTextString { get; }

        /// <summary>
        /// Mirrors the subscriber's HasActiveAlarms flag.
        /// </summary>
        [ObservableAsProperty]
        public bool IsAlarmingSector { get; }

        public ReactiveCommand<Unit, Unit> SaveWavestripCommand { get; }

        public string SaveWavestripHintText => AppResx.SaveWavestrip;

        public string MobileCaregiverFragmentTitle => AppResx.MobileCaregiverFragmentTitle;

        /// <summary>
        /// Convenience constructor that resolves the schedulers, the bed subscriber handle and the
        /// application state from their shared instances.
        /// </summary>
        public PatientLiveDataViewModel(LiveDataViewArguments args)
            : this(RxApp.MainThreadScheduler,
                   RxApp.TaskpoolScheduler,
                   MobilityConnectionService.Instance.GetBedSubscriber(args.SubscriptionInfo),
                   args,
                   ApplicationState.Instance)
        {
        }

        /// <summary>
        /// The handle is disposed together with this view model, and every subscription below is
        /// added to Disposables so that disposing the view model tears them all down.
        /// </summary>
        public PatientLiveDataViewModel(IScheduler mainScheduler,
                                        IScheduler taskScheduler,
                                        ISingleBedSubscriberHandle subscriberHandle,
                                        LiveDataViewArguments args,
                                        ApplicationState appState)
        {
            _viewArgs = args;
            _appState = appState;
            _subscriberHandle = subscriberHandle.DisposeWith(Disposables);
            _bedSubscriber = subscriberHandle.BedSubscriber;
            _mainScheduler = mainScheduler;
            _taskScheduler = taskScheduler;

            // Wire up observables
            this.WhenAnyValue(vm => vm._bedSubscriber.HasActiveAlarms)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsAlarmingSector)
                .DisposeWith(Disposables);

            // Null updates are filtered out, so the string keeps its last value, starting from
            // empty, until patient data arrives.
            this.WhenAnyValue(vm => vm._bedSubscriber.LastPatientUpdate)
                .Where(x => x != null)
                .Select(patientUpdate => MobilityServerMessageHelper.GetPatientInfoString(patientUpdate, null))
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.PatientInfoString, string.Empty)
                .DisposeWith(Disposables);

            // The button shows only with a patient update, a PicVersion of at least 3.4 and a
            // nonzero sequence. For example, version 3.3 hides it even when data is present.
            _bedSubscriber.WhenAnyValue(x => x.LastPatientUpdate,
                                        x => x.MobilityService.PicVersion,
                                        x => x.CurrentSequenceId,
                                        (patientUpdate, version, seqId) =>
                                            patientUpdate != null && version >= 3.4 && seqId != 0)
                          .ObserveOn(_mainScheduler)
                          .ToPropertyEx(this, x => x.IsSaveButtonVisible)
                          .DisposeWith(Disposables);

            // The checks run in a fixed priority and the first match wins: SSL error,
            // authentication error, client too old, bed not found, no connection, equipment
            // status, monitor state, bed state, and finally an empty string.
            _bedSubscriber.WhenAnyValue(x => x.LastPatientUpdate,
                                        x => x.MobilityService.ConnectionStatus,
                                        x => x.MobilityService.DoesMobilityConnectionExist,
                                        x => x.MobilityService.AuthenticationResult,
                                        x => x.MobilityService.IsSslError,
                                        x => x.IsBedNotFound,
                                        x => x.MobilityService.PicVersion,
                                        x => x.NumberOfNumericsManaged,
                                        (patientUpdate, connectionStatus, mobilityConnExists, authResult, isSslError, isBedError, picVersion, numericCount) =>
                                        {
                                            // ResultCode == 0 is sent from mobilityServer when initial authentication between mobilityServer+CareTouch has
                                            //      been done so we don't display this as an error
                                            // Furthermore, ResultCodes.Unavailable is returned when client application is too old, which is
                                            //      handled in pic provider, so also ignore it here.
                                            bool displayAuthError = !ComparisonHelper.IsOneOf(authResult.ResultCode, MobileResultCodes.Success, MobileResultCodes.Unavailable);

                                            if (isSslError)
                                            {
                                                return AppResx.ErrorSllPolicyShort;
                                            }
                                            if (displayAuthError)
                                            {
                                                return AppResx.ErrorUsernamePasswordMisconfiguration;
                                            }
                                            // Math.Floor(3.6) is 3, so a picVersion of 4.1 (floor
                                            // 4) reports the client as too old, while 3.9 (floor
                                            // 3) passes.
                                            if (Math.Floor(3.6) < Math.Floor(picVersion))
                                            {
                                                // Be pessimistic: if we don't know the server version it's enough that major versions are different
                                                return AppResx.ErrorsClientTooOld;
                                            }
                                            // A missing bed is reported only while the connection
                                            // itself is up; otherwise the connection branch below
                                            // handles it.
                                            if (isBedError && connectionStatus == ConnectionStatuses.Connected)
                                            {
                                                // No connection to bed
                                                return String.Format(AppResx.ErrorsLocationNotFound, _subscriberHandle.SubscriptionInfo.BedLabel);
                                            }
                                            // Statuses other than Idle or Connected count as
                                            // disconnected only when a mobility connection is
                                            // configured to exist.
                                            if (!ComparisonHelper.IsOneOf(connectionStatus, ConnectionStatuses.Idle, ConnectionStatuses.Connected)
                                                && mobilityConnExists)
                                            {
                                                // No connection
                                                return AppResx.PatientViewAcitivtyNoConnection;
                                            }
                                            if (patientUpdate != null)
                                            {
                                                var equipment = patientUpdate.Patient.Equipment;

                                                // Equipment status takes precedence only while no
                                                // numerics are being managed, so a bed that shows
                                                // numerics skips to the monitor state.
                                                if ((equipment.Status.Value != MobileEquipmentStates.Undefined) &&
                                                    !string.IsNullOrEmpty(equipment.Status.DisplayValue) &&
                                                    numericCount == 0)
                                                {
                                                    return equipment.Status.DisplayValue;
                                                }
                                                if ((equipment.MonitorState.Value != MobileMonitoringStates.Undefined) &&
                                                    !string.IsNullOrEmpty(equipment.MonitorState.DisplayValue))
                                                {
                                                    return equipment.MonitorState.DisplayValue;
                                                }

                                                // Leave & Discharge Handling
                                                var bedState = patientUpdate.Patient.Bed.Status;

                                                if (bedState.Value != MobileBedStates.Undefined &&
                                                    !string.IsNullOrEmpty(bedState.DisplayValue))
                                                {
                                                    return bedState.DisplayValue;
                                                }
                                            }
                                            return string.Empty;
                                        })
                          .ObserveOn(_mainScheduler)
                          .ToPropertyEx(this, x => x.StatusTextString, string.Empty)
                          .DisposeWith(Disposables);

            // No ObserveOn is needed here because StatusTextString is already produced on the main
            // scheduler.
            this.WhenAnyValue(vm => vm.StatusTextString)
                .Select(statusText => !string.IsNullOrEmpty(statusText))
                .ToPropertyEx(this, x => x.IsStatusTextVisible)
                .DisposeWith(Disposables);

            // Update screen timeout when settings are changed
            this.WhenAnyValue(vm => vm._bedSubscriber.MobilityService.CurrentSettings)
                .Select((MobileSettingsResponse settings) =>
                {
                    // Seconds(coming in settings) to minutes
                    return MobilityServerMessageHelper.GetTimeoutValue(settings);
                })
                .Subscribe((ushort minutes) =>
                {
                    // While hidden the countdown stays stopped; OnViewVisible reads the current
                    // settings again.
                    if (IsViewVisible)
                    {
                        SetScreenTimeout(minutes);
                    }
                })
                .DisposeWith(Disposables);

            // When the sequence returns to zero or no patient update exists, the id becomes empty.
            this.WhenAnyValue(vm => vm.FrozenWavesSequence)
                .Select(sequence => {
                    var message = _bedSubscriber.LastPatientUpdate;
                    if (sequence == 0 || message == null)
                    {
                        return string.Empty;
                    }
                    return message.Patient.Info.Id;
                })
                .ToPropertyEx(this, x => x.FrozenWavesPatientId, string.Empty)
                .DisposeWith(Disposables);

            // Switch listens only to the latest countdown, so each new SetScreenTimeout call
            // cancels the previous timer. Every emission is moved to the main scheduler and then
            // closes the current view.
            _timeoutSubject.Switch().ObserveOn(_mainScheduler).Subscribe((x) =>
            {
                NavigationMgr.ExitCurrentView();
            }).DisposeWith(Disposables);

            // Wraps OnSaveWavestripClicked so the view can bind the save button to a command.
            SaveWavestripCommand = ReactiveCommand.Create(() =>
            {
                OnSaveWavestripClicked();
            });
        }

        /// <summary>
        /// Resubscribes to bed data and starts the countdown from the current settings, because
        /// OnViewHidden stopped both.
        /// </summary>
        public override void OnViewVisible()
        {
            _subscriberHandle.Subscribe();

            // Update screen timeout when view is seen
            ushort minutes = MobilityServerMessageHelper.GetTimeoutValue(_bedSubscriber.MobilityService.CurrentSettings);
            SetScreenTimeout(minutes);
        }

        /// <summary>
        /// Pushing zero replaces the running countdown with Never, so a hidden view cannot time
        /// out.
        /// </summary>
        public override void OnViewHidden()
        {
            _subscriberHandle.Unsubscribe();
            SetScreenTimeout(0);
        }

        /// <summary>
        /// Returns true only when it closes the application UI, which requires both the view
        /// arguments and the application state to request exit on back; false leaves the back press
        /// to the caller.
        /// </summary>
        public bool HandleBackButton()
        {
            // Exit application if back button has been pressed while on PatientLiveDataView
            bool onSlave = _viewArgs.ExitAppOnBack && _appState.ExitActivityOnBackButton;
            if (onSlave)
            {
                NavigationMgr.CloseApplicationUI();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Because Switch drops the previous interval, each call restarts the full countdown from
        /// the current settings.
        /// </summary>
        public void ResetInteractionTimeout()
        {
            ushort minutes = MobilityServerMessageHelper.GetTimeoutValue(_bedSubscriber.MobilityService.CurrentSettings);
            SetScreenTimeout(minutes);
        }

        /// <summary>
        /// Each list entry is an array of waves. The result is true only if some array holds more
        /// than one wave and a nonzero sequence is found; otherwise the frozen state is cleared and
        /// saving reverts to live data.
        /// </summary>
        public bool SetFrozenWaves(List<MobileWave[]> frozenWavesList)
        {
            var foundWaves = false;
            var timestamp = DateTimeOffset.MinValue;
            ulong sequence = 0;

            foreach (var waves in frozenWavesList)
            {
                // The |= keeps the flag true once any array qualifies, regardless of the arrays
                // that follow.
                foundWaves |= waves.Length > 1;

                var lastWave = waves.LastOrDefault();
                if (lastWave != null)
                {
                    var lastSegment = lastWave.WaveSegments.LastOrDefault();
                    // A strictly greater comparison keeps the newest segment across all arrays.
                    // For example, last-segment sequences of 10 and 12 select 12 with its time,
                    // and a tie keeps the timestamp found first.
                    if (lastSegment != null && lastSegment.Sequence > sequence)
                    {
                        sequence = lastSegment.Sequence;
                        timestamp = lastSegment.Time;
                    }
                }
            }

            if (foundWaves && sequence != 0)
            {
                FrozenWavesDateTime = timestamp;
                FrozenWavesSequence = sequence;
                return true;
            }

            FrozenWavesDateTime = DateTimeOffset.MinValue;
            FrozenWavesSequence = 0;
            return false;
        }
    }
}
