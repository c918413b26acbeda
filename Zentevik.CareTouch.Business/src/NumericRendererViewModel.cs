using CareEvent.EventCommunication.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Xamarin.Essentials;
using System.Reactive.Threading.Tasks;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// This View Model represents a SingleBedSubscriber on the tablet.
    /// This class implements IPhysioItemCommands, for forwarding commands from the NumericRowRenderer.
    /// </summary>
    public class NumericRendererViewModel
        : BaseViewModel, IPhysioItemCommands, IDragDropAdapterHelper, ISimplePopupMenuItemClickHandler
    {
        /// <summary>
        /// The position that the 4th Numeric should have in the sort order
        /// </summary>
        private const int EwsNumericPosition = 3;

        /// <summary>
        /// The position that the 5th Numeric should have in the sort order
        /// </summary>
        private const int SpsNumericPosition = 4;

        private readonly PatientPhysioSettingType _patientPhysioSetting;

        /// <summary>
        /// Reference to a dependency injected instance of an IScheduler Implementation that is injected via the constructor. This Scheduler assures that Asynchronous Code resumes execution on
        /// the main thread at the appropriate time.
        /// </summary>
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Reference to a dependency injected instance of an IScheduler Implementation that is injected via the constructor. This Scheduler assures that Asynchronous Code is executed on a
        /// background thread.
        /// </summary>
        private readonly IScheduler _taskScheduler;

        private readonly ISimplePopupMenuViewer _popupViewer;

        private readonly SettingsMgr _settingsMgr;

        /// <summary>
        /// The arguments for how the renderer should be displayed
        /// </summary>
        private readonly NumericRendererViewArguments _rendererArgs;

        /// <summary>
        /// This list holds the PhysioIds of the Numerics that have been removed by the patient settings
        /// </summary>
        private readonly SourceList<uint> _settingsRemovedNumericsList;

        /// <summary>
        /// This observable cache stores all possible NumericItemViewModels for showing NumericValues in the <see cref="NumericRowRenderer"/>. The NumericItemViewModel 
        /// instances in this list include those hidden by patient preference or uninitialized Numerics
        /// No reference to this Observable Cache is held by any entities other than this one, in order to protect the integrity of the Key used for the cache.
        /// </summary>
        private readonly SourceCache<NumericItemViewModel, uint> _drawableNumericsCache;

        private readonly ReadOnlyObservableCollection<NumericItemViewModel> _numericItemsCollection;

        /// <summary>
        /// Maps Phsyio IDs to the original string from the USD. This dictionary is used to map a Physio ID to the origial USD defined text item for that Physio ID
        /// </summary>
        private readonly Dictionary<uint, string> _physioIdToLabelDictionary;

        private readonly Subject<bool> _dismissDragDropSubject;

        private readonly CompositeDisposable _bedSubscriptionDisposables;

        private readonly CompositeDisposable _patientIdDisposables;

        /// <summary>
        /// This object is used to lock access to critical operations
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// Reference to the SingleBedSubscriber for this Renderer. Used to forward appropriate Commands to the correct bed
        /// </summary>
        private SingleBedSubscriber _bedSubscriber;

        private string _patientId;

        private string _bedId;

        private bool _isDisposed;

        /// <summary>
        /// IDisposable for tracking a Numeric Control Invoke operation. This value is reset whenever the operation is completed or a timeout occurs.
        /// </summary>
        [Reactive]
        private IDisposable ServerResponseTimerSubscription { get; set; }

        /// <summary>
        /// Reference to the currently selected Numeric. This is the Numeric that is displaying an isSelected border, and is usually the Numeric that is longpressed.
        /// Used when requesting the available controls
        /// </summary>
        [Reactive]
        private MobileNumeric SelectedNumeric { get; set; }

        /// <summary>
        /// PhysioId for the Item that is currently selected.
        /// </summary>
        [Reactive]
        private uint SelectedPhysioId { get; set; }

        [Reactive]
        private IList<uint> ServerSortOrderList { get; set; }

        [Reactive]
        private IList<uint> FinalSortOrderList { get; set; }

        /// <summary>
        /// Property which indicates if the Numerics can be pressed
        /// </summary>
        [ObservableAsProperty]
        public bool AreNumericPressable { get; }

        /// <summary>
        /// Property which indicates the current loading was visible
        /// </summary>
        [ObservableAsProperty]
        public bool IsLoadingVisible { get; }

        /// <summary>
        /// Property which indicates if the Numeric Control Popup should be displayed
        /// </summary>
        [ObservableAsProperty]
        public bool IsControlsPopupDisplayed { get; }

        /// <summary>
        /// Property which indicates if the Numeric Reset buttons should be displayed
        /// </summary>
        [Reactive]
        public bool IsResetNumericsButtonVisible { get; private set; }

        /// <summary>
        /// Property which indicates if the Add Numerics button should be displayed
        /// </summary>
        [ObservableAsProperty]
        public bool IsAddNumericsButtonVisible { get; }

        /// <summary>
        /// Property which indicates how many numerics are currently visible
        /// </summary>
        [ObservableAsProperty]
        public int VisibleNumericsCount { get; }

        [Reactive]
        public List<MobileNumericControl> ControlsToDisplay { get; private set; }

        /// <summary>
        /// Indicates if drag drop should be dismissed
        /// </summary>
        public IObservable<bool> DismissDragDrop => _dismissDragDropSubject.ObserveOn(_mainScheduler);

        /// <summary>
        /// This ObservableCollectionExtended is use for Data Binding to the vidible Numerics in the <see cref="NumericRowRenderer"/>
        /// </summary>
        public ReadOnlyObservableCollection<NumericItemViewModel> NumericItemsCollection => _numericItemsCollection;
        /// <summary>
        /// This is the command to send controls invokes
        /// </summary>
        public ReactiveCommand<MobileNumericControl, Unit> InvokeControlsCommand { get; }

        /// <summary>
        /// Shows the popup menu of available Numerics that have been previoulsy removed.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ShowAvailableNumericsCommand { get; }

        /// <summary>
        /// Reset back to all Numerics to Default
        /// </summary>
        public ReactiveCommand<Unit, Unit> ResetPhysioNumericsCommand { get; }

        /// <summary>
        /// Constructor for NumericRendererViewModel required by Splat.
        /// </summary>
        /// <param name="rendererArgs">The arguments for how the row renderer should display</param>
        /// <param name="popupViewer">An Instance of ISimplePopupMenuViewer to use for displaying popup menus in this Xamarin View. Note that instances of View can be Split Tunneled.</param>
        public NumericRendererViewModel(NumericRendererViewArguments rendererArgs, ISimplePopupMenuViewer popupViewer)
            : this(rendererArgs, popupViewer, RxApp.MainThreadScheduler, RxApp.TaskpoolScheduler, SettingsMgr.Instance)
        {
        }

        /// <summary>
        /// Constructor for NumericRendererViewModel with dependency injected IScheduler. This is meant to ease testing and to allow RX operations to be chained more easily.
        /// </summary>
        /// <param name="rendererArgs">The arguments for how the row renderer should display</param>
        /// <param name="popupViewer">An Instance of ISimplePopupMenuViewer to use for displaying popup menus in this Xamarin View. Note that instances of View can be Split Tunneled.</param>
        /// <param name="mainScheduler">Implementation of IScheduler that will assure that that logic that is intended for immediate interation with the UI is executed on the main thread.</param>
        /// <param name="taskScheduler">Implementation of IScheduler that will assure that Asynchronous code is executed on a Thread other than the main thread.</param>
        /// <param name="settingsMgr">The SettingsMgr instance to use when getting settings for this bed/patient</param>
        public NumericRendererViewModel(NumericRendererViewArguments rendererArgs, ISimplePopupMenuViewer popupViewer, IScheduler mainScheduler, IScheduler taskScheduler, SettingsMgr settingsMgr)
        {
            _settingsRemovedNumericsList = new SourceList<uint>();
            _drawableNumericsCache = new SourceCache<NumericItemViewModel, uint>(x => x.PhysioId);
            _physioIdToLabelDictionary = new Dictionary<uint, string>();
            _dismissDragDropSubject = new Subject<bool>();
            _bedSubscriptionDisposables = new CompositeDisposable();
            _patientIdDisposables = new CompositeDisposable();
            _lock = new object();
            _patientId = string.Empty;
            _bedId = string.Empty;
            ServerSortOrderList = new List<uint>();
            FinalSortOrderList = new List<uint>();
            ControlsToDisplay = new List<MobileNumericControl>();
            _rendererArgs = rendererArgs;
            _popupViewer = popupViewer;
            _mainScheduler = mainScheduler;
            _taskScheduler = taskScheduler;
            _settingsMgr = settingsMgr;

            // StartWithEmpty gives the filter an immediate value. Without it, Filter would wait
            // for the first change to the removed list and show no tiles.
            var filterPredicate = _settingsRemovedNumericsList
                .Connect()
                .StartWithEmpty()
                .ToCollection()
                .Select(GetFilterFunc);

            // Empty order lists are skipped, so the current sort is kept rather than replaced by
            // one where every tile compares equal.
            var sortComparerObs = this.WhenAnyValue(x => x.FinalSortOrderList)
                .Where(x => x.Count != 0)
                .Select(GetSortComparer);

            // DisposeMany disposes each item view model when it leaves the cache, including on
            // Clear after a disconnect or subscriber change.
            _drawableNumericsCache
                .Connect()
                .DisposeMany()
                .Filter(filterPredicate)
                .Sort(sortComparerObs)
                .Bind(out _numericItemsCollection)
                .Subscribe().DisposeWith(Disposables);

            _numericItemsCollection
                .ToObservableChangeSet()
                .ToCollection()
                .Select(x => x.Count)
                .ToPropertyEx(this, x => x.VisibleNumericsCount)
                .DisposeWith(Disposables);

            // Only tiles currently visible are updated. A SelectedPhysioId of 0 is used to clear
            // the selection.
            this.WhenAnyValue(x => x.SelectedPhysioId).Subscribe(selectedPhysioId =>
            {
                _numericItemsCollection.ForEach(x => x.IsSelected = (x.PhysioId == selectedPhysioId));
                return;
            }).DisposeWith(Disposables);

            this.WhenAnyValue(x => x.IsDragDropMode)
                .CombineLatest(
                    _settingsRemovedNumericsList.CountChanged,
                    this.WhenAnyValue(x => x.VisibleNumericsCount), (isDragDropMode, hiddenNumericsCount, visibleNumericsCount) =>
                    {
                        // AreNumericPressable is read when one of the three sources emits and is
                        // not itself observed, so a change to it alone does not re-evaluate this.
                        if (AreNumericPressable && (isDragDropMode || visibleNumericsCount == 0))
                        {
                            return hiddenNumericsCount > 0;
                        }

                        return false;
                    })
                .ToPropertyEx(this, x => x.IsAddNumericsButtonVisible)
                .DisposeWith(Disposables);

            this.WhenAnyValue(x => x.IsDragDropMode)
                .CombineLatest(
                    _numericItemsCollection.ToObservableChangeSet().ToCollection(),
                    this.WhenAnyValue(x => x.IsResetNumericsButtonVisible),
                    (isDragDropMode, visibleNumerics, isResetNumericsVisible) =>
                    {
                        for (int index = 0; index < visibleNumerics.Count; index++)
                        {
                            var viewModel = visibleNumerics.ElementAt(index);
                            viewModel.IsDragDropMode = isDragDropMode;
                            // Only the last visible tile gets the right margin, and only in drag
                            // mode while the reset button is shown.
                            viewModel.ShouldDisplayRightMargin = isDragDropMode && isResetNumericsVisible && index == visibleNumerics.Count - 1;
                        }

                        ShouldUpdateRightMargin = isDragDropMode && isResetNumericsVisible;

                        return Unit.Default;
                    })
                .Subscribe()
                .DisposeWith(Disposables);

            // The loading indicator follows the timer: it shows while a control request is pending
            // and hides once the subscription is set back to null.
            this.WhenAnyValue(vm => vm.ServerResponseTimerSubscription)
                .Select(x => x != null)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsLoadingVisible)
                .DisposeWith(Disposables);

            // The popup stays open while waiting for a response or while any controls are listed.
            this.WhenAnyValue(vm => vm.IsLoadingVisible, vm => vm.ControlsToDisplay,
                    (loading, controls) => loading || controls.Any())
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsControlsPopupDisplayed)
                .DisposeWith(Disposables);

            // This block is what creates or sends any commands that are handled by the class
            InvokeControlsCommand = ReactiveCommand.Create(
                (MobileNumericControl numericInvoke) => { return InvokeNumericControlImpl(numericInvoke); }, this.WhenAnyValue(x => x.IsViewVisible));

            // Reset the Numerics sorting and selection to initial settings on the device
            ResetPhysioNumericsCommand = ReactiveCommand.Create(() =>
            {
                _settingsMgr.ResetPatientPhysioSettings(_patientId, _bedId, _patientPhysioSetting);
            });

            // Show popup menu of previously hidden Numerics
            ShowAvailableNumericsCommand = ReactiveCommand.Create(() =>
            {
                // Menu item ids count from 0 in the order of the removed list, and restart for
                // each show. A removed id must have a label in the dictionary, or the indexer
                // throws.
                int id = 0;
                _settingsRemovedNumericsList.Connect()
                    .Transform<uint, ISimplePopupMenuItem>(
                        physioId => new PhysioDataPopupMenuItem() { ItemId = id++, Name = _physioIdToLabelDictionary[physioId], PhysioId = physioId })
                    .Bind(out var viewItemsBinding)
                    .Subscribe();
                _popupViewer.ShowSimplePopupMenu(viewItemsBinding, this);
            });

        }

        /// <summary>
        /// Updates the bed subscriber instance to the new instance on subscription change.
        /// The subscriber will be disposed by the NumericContextManager, so this handles watching it for changes
        /// </summary>
        /// <param name="subscriber">New subscriber to update to.</param>
        public void UpdateBedSubscriber(SingleBedSubscriber subscriber)
        {
            // The previous bed's subscriptions, selection and tiles are cleared before the new one
            // is attached. A null subscriber leaves the renderer empty.
            RemoveBedSubscriber();
            _bedSubscriber = subscriber;

            if (_bedSubscriber == null)
            {
                return;
            }

            // Create observables for fields that are bound to the view
            this.WhenAnyValue(vm => vm._bedSubscriber.MobilityService.PicVersion,
                    version => _rendererArgs.AreNumericsPressable && version >= 3.4)
               .ObserveOn(_mainScheduler)
               .ToPropertyEx(this, x => x.AreNumericPressable, _rendererArgs.AreNumericsPressable && _bedSubscriber.MobilityService.PicVersion >= 3.4)
               .DisposeWith(_bedSubscriptionDisposables);

            this.WhenAnyObservable(x => x._bedSubscriber.CurrentNumerics)
                .ObserveOn(_mainScheduler)
                .Subscribe(numericChanges =>
                {
                    _drawableNumericsCache.Edit(source =>
                    {
                        foreach (var change in numericChanges)
                        {
                            // The cache key is the PhysioId of the last attribute. AddOrUpdate
                            // uses the same id, so a later Remove finds the entry.
                            var physioId = change.Current.NumericAttributes.Last().PhysioId;
                            if (change.Reason == ChangeReason.Remove)
                            {
                                source.RemoveKey(physioId);
                            }
                            else
                            {
                                AddOrUpdate(source, physioId, change.Current);
                            }
                        }
                    });
                }).DisposeWith(_bedSubscriptionDisposables);

            this.WhenAnyObservable(x => x._bedSubscriber.CurrentEnumerations)
                .ObserveOn(_mainScheduler)
                .Subscribe(enumChanges =>
                {
                    _drawableNumericsCache.Edit(source =>
                    {
                        // Enumerations become tiles only from PIC version 3.4, and only for EWS
                        // ids or 195058.
                        if (_bedSubscriber.MobilityService.PicVersion >= 3.4)
                        {
                            foreach (var change in enumChanges.Where(change => change.Current.EnumerationAttributes != null))
                            {
                                var physioId = change.Current.EnumerationAttributes.Last().PhysioId;
                                if (PhysioIds.IsEwsId(physioId) || physioId == 195058u)
                                {
                                    if (change.Reason == ChangeReason.Remove)
                                    {
                                        source.RemoveKey(physioId);
                                    }
                                    else
                                    {
                                        AddOrUpdate(source, physioId, change.Current);
                                    }
                                }
                            }
                        }

                    });
                }).DisposeWith(_bedSubscriptionDisposables);

            // The controls response is hooked only when tiles are pressable and the platform is
            // not Android. Elsewhere a long press gets no response handler, and the timeout alert
            // is what ends the wait.
            if (_rendererArgs.AreNumericsPressable && DeviceInfo.Platform != DevicePlatform.Android)
            {
                _bedSubscriber.NumericControlsResponseReceived
                    .ObserveOn(_mainScheduler)
                    .Subscribe(OnNumericResponseReceived)
                    .DisposeWith(_bedSubscriptionDisposables);
            }

            // Each patient id change rebuilds the per-patient settings subscriptions for that
            // patient and bed.
            this.WhenAnyValue(x => x._bedSubscriber.PatientId)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnPatientIdChanged)
                .DisposeWith(_bedSubscriptionDisposables);

            this.WhenAnyValue(x => x._bedSubscriber.PhysioConfig)
                .Where(x => x != null)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnPhysioConfigReceived)
                .DisposeWith(_bedSubscriptionDisposables);

            this.WhenAnyValue(x => x._bedSubscriber.MobilityService.ConnectionStatus)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnConnectionStatusChanged)
                .DisposeWith(_bedSubscriptionDisposables);
        }

        /// <summary>
        /// Disposes of ServerResponseTimer if the user presses off the Popup without choosing a command.
        /// </summary>
        public void DismissControlsPopup()
        {
            DisposeTimerSubscription();

            if (ControlsToDisplay.Count > 0)
            {
                // A new list is assigned instead of clearing the existing one, so WhenAnyValue
                // sees the change and the popup closes.
                ControlsToDisplay = new List<MobileNumericControl>();
            }
        }

        /// <summary>
        /// Dismisses the Drag Drop mode if we are no longer focused
        /// </summary>
        public override void OnViewHidden()
        {
            if (IsDragDropMode)
            {
                IsDragDropMode = false;
            }
        }

        [Reactive]
        public bool IsDragDropMode { get; set; }

        [Reactive]
        public bool ShouldUpdateRightMargin { get; set; }

        public bool OnItemMove(int from, int to)
        {
            // Positions index the visible, sorted collection, so hidden tiles are not part of the
            // saved order. They are appended again from the server order when the order is
            // recomputed.
            var listOfPhysioIds = new List<uint>(_numericItemsCollection.Select(x => x.PhysioId)).ToList<uint>();
            listOfPhysioIds.MoveItem(from, to);
            _settingsMgr.SetSortOrder(_patientId, _bedId, listOfPhysioIds, _patientPhysioSetting);
            return true;
        }

        public void OnItemRemove(int position)
        {
            // The position must be a valid index into the visible collection, or the indexer
            // throws.
            var physioId = _numericItemsCollection[position].PhysioId;
            _settingsMgr.SetPhysioIdAsRemoved(_patientId, _bedId, physioId, _patientPhysioSetting);
        }

        public void SetSelectedPosition(int position)
        {
            if (position == -1)
            {
                // -1 means no position is selected, and it maps to the id 0 used to clear all
                // IsSelected flags.
                SelectedPhysioId = 0;
            }
            else
            {
                SelectedPhysioId = _numericItemsCollection[position].PhysioId;
            }
        }

        public bool OnPopupMenuItemClicked(ISimplePopupMenuItem menuItem)
        {
            // The cast holds only for items built by ShowAvailableNumericsCommand.
            var physioItem = (PhysioDataPopupMenuItem)menuItem;
            _settingsMgr.SetPhysioIdAsIncluded(_patientId, _bedId, physioItem.PhysioId, _patientPhysioSetting);
            return true;
        }

        public void RemovePhysioItem(uint physioId)
        {
            _settingsMgr.SetPhysioIdAsRemoved(_patientId, _bedId, physioId, _patientPhysioSetting);
        }

        public void GetAvailableControls(object physioObject)
        {
            if (physioObject is MobileNumeric numeric)
            {
                SelectedNumeric = numeric;

                // Update the UI only if the user has long pressed a physio item
                if (IsNumericPressable(SelectedNumeric))
                {
                    // The 5000 ms timer starts before the request is sent, so a fast response
                    // finds it already set and can dispose it. A response, a connection error or a
                    // dismissal cancels it before it fires.
                    ServerResponseTimerSubscription = Observable.Timer(TimeSpan.FromMilliseconds(5000), _taskScheduler)
                        .ObserveOn(_mainScheduler)
                        .Subscribe(x =>
                        {
                            DisposeTimerSubscription();

                            AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsNoResponse);
                        });

                    // The request runs on the task scheduler so the UI thread is not blocked.
                    Observable.Start(() =>
                    {
                        _bedSubscriber.GetAvailableNumericControls(SelectedNumeric.Id.ToString());
                    }, _taskScheduler);
                }
            }
        }

        private void OnNumericResponseReceived(MobileNumericControlsResponse response)
        {
            DisposeTimerSubscription();

            // A supervisory token error also clears any listed controls. Other non-success codes
            // only stop the loading state and leave the list as it was.
            if (response.Result.ResultCode == MobileResultCodes.ResultInvalidSupervisoryTokenError)
            {
                AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsUserHasNoRemoteControlsInvokePermission);
                ControlsToDisplay = new List<MobileNumericControl>();
                return;
            }

            if (response.Result.ResultCode == MobileResultCodes.Success)
            {
                ControlsToDisplay = response.Controls;
            }
        }

        private Func<NumericItemViewModel, bool> GetFilterFunc(IReadOnlyCollection<uint> filteredNumerics)
        {
            return itemModel => !filteredNumerics.Contains(itemModel.PhysioId);
        }

        private IComparer<NumericItemViewModel> GetSortComparer(IEnumerable<uint> orderedNumerics)
        {
            // The comparer orders tiles by each id's index in the captured list, and a new
            // comparer is built whenever FinalSortOrderList is replaced.
            return new GenericComparer<NumericItemViewModel>((x, y) =>
            {
                int xNumericSort = orderedNumerics.IndexOf(x.PhysioId);
                int yNumericSort = orderedNumerics.IndexOf(y.PhysioId);
                return xNumericSort.CompareTo(yNumericSort);
            });
        }

        private void SetSortOrder(IList<uint> newSortOrder)
        {
            // The list is assigned only when its content differs, so an identical order does not
            // trigger a re-sort.
            if (!FinalSortOrderList.SequenceEqual(newSortOrder))
            {
                FinalSortOrderList = newSortOrder;
            }
        }

        private void OnPatientIdChanged(string newPatientId)
        {
            _patientId = newPatientId;
            _bedId = _bedSubscriber.CurrentSubscribedBedId;
            _patientIdDisposables.Clear();

            var uniqueSettingsKey = PatientPhysioDataSettings.GetUniqueSettingsKey(_patientId, _bedId, _patientPhysioSetting);
            // Seeding a Remove change with a null Current lets CombineLatest emit before any
            // stored settings exist. Every consumer treats Remove as "no patient settings", so
            // Current must not be read on that branch.
            var localSettingsChanges = _settingsMgr
                .PatientPhysioOrder.Watch(uniqueSettingsKey)
                .StartWith(new[] { new Change<PatientPhysioDataSettings, string>(ChangeReason.Remove, string.Empty, null) });

            localSettingsChanges
                .CombineLatest(this.WhenAnyValue(x => x.ServerSortOrderList), (patientSettings, serverOrder) =>
                {
                    if (patientSettings.Reason == ChangeReason.Remove)
                    {
                        // No patient settings exist, use current server order
                        SetSortOrder(serverOrder);
                        // With no patient settings, nothing is hidden, so a reset or a new patient
                        // restores every tile.
                        _settingsRemovedNumericsList.Clear();
                    }
                    else
                    {
                        // Some patient settings exist, insert any new Numerics into local order and then update removed items
                        var finalSortOrder = new List<uint>(patientSettings.Current.OrderedPhysioIds);
                        // Server ids missing from the saved order are appended after it. A saved
                        // [7,3] with server [3,5,7] gives [7,3,5].
                        serverOrder.ForEach(x =>
                        {
                            if (!finalSortOrder.Contains(x))
                            {
                                finalSortOrder.Add(x);
                            }
                        });

                        SetSortOrder(finalSortOrder);

                        // Only removed ids the server still reports stay hidden. A saved removed
                        // list of [5,9] with server [3,5,7] leaves [5]. EditDiff applies only the
                        // difference, so unchanged entries raise no change notifications.
                        var removedItems = patientSettings.Current.RemovedPhysioIds.Intersect(serverOrder);
                        _settingsRemovedNumericsList.EditDiff(removedItems);
                    }
                    return Unit.Default;
                })
                .ObserveOn(_mainScheduler)
                .Subscribe()
                .DisposeWith(_patientIdDisposables);

            // Special case. Sending in a patient that does not already have any local settings doesn't trigger a change for removed keys either,
            // so send in the default key instead.
            this.WhenAnyValue(x => x.IsDragDropMode)
                .CombineLatest(
                    localSettingsChanges,
                    this.WhenAnyValue(x => x.VisibleNumericsCount),
                    _settingsRemovedNumericsList.CountChanged,
                    (isDragDropMode, patientSettings, visibleNumerics, hiddenNumericCount) =>
                    {
                        // Settings with both lists empty count as no settings, so the reset button
                        // stays hidden.
                        var isPatientSettingsNotNull = patientSettings.Reason != ChangeReason.Remove && (patientSettings.Current.OrderedPhysioIds.Count > 0 || patientSettings.Current.RemovedPhysioIds.Count > 0);
                        return AreNumericPressable && (isDragDropMode || visibleNumerics == 0 && hiddenNumericCount > 0) && isPatientSettingsNotNull;
                    })
                .Subscribe(isVisible =>
                {
                    IsResetNumericsButtonVisible = isVisible;
                })
                .DisposeWith(_patientIdDisposables);
        }

        private void OnPhysioConfigReceived(MobilePhysioData newConfig)
        {
            ControlsToDisplay = new List<MobileNumericControl>();
            // A new configuration ends drag mode, because the tile set and order may change
            // underneath it.
            if (IsDragDropMode)
            {
                _dismissDragDropSubject.OnNext(true);
            }

            foreach (var enumeration in newConfig.Enumerations)
            {
                var enumAttr = enumeration.EnumerationAttributes.First();
                _physioIdToLabelDictionary[enumAttr.PhysioId] = enumAttr.Label;
            }

            var newSortOrderList = new List<uint>();
            foreach (var numeric in newConfig.Numerics)
            {
                var numericAttr = numeric.NumericAttributes.First();
                newSortOrderList.Add(numericAttr.PhysioId);
                _physioIdToLabelDictionary[numericAttr.PhysioId] = numericAttr.Label;
            }

            // Insert the special Numerics into specific positions.
            newSortOrderList.InsertOrAdd(EwsNumericPosition, 194954u);
            // Both inserts use the same index, so the second pushes the first one right. For
            // [a,b,c,d,e] the result is [a,b,c,195057,194954,d,e], and the next insert at 4 gives
            // [a,b,c,195057,195058,194954,d,e]. Reordering these three calls changes the default
            // tile order.
            newSortOrderList.InsertOrAdd(EwsNumericPosition, 195057u);
            // This runs after the two inserts at EwsNumericPosition, so index 4 lands after the
            // item inserted second.
            newSortOrderList.InsertOrAdd(SpsNumericPosition, 195058u);
            ServerSortOrderList = newSortOrderList;
        }

        private void OnConnectionStatusChanged(ConnectionStatuses status)
        {
            // Tiles are dropped only on NotConnected; ErrorEncountered keeps the last values on
            // screen.
            if (status == ConnectionStatuses.NotConnected)
            {
                _drawableNumericsCache.Clear();
            }

            // The "unable to send" alert shows only when a control request was pending.
            if (status.IsOneOf(ConnectionStatuses.ErrorEncountered, ConnectionStatuses.NotConnected) &&
                ServerResponseTimerSubscription != null)
            {
                DisposeTimerSubscription();
                AlertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsUnableToSend);
            }
        }

        private void AddOrUpdate(ISourceUpdater<NumericItemViewModel, uint> updater, uint physioId, object item)
        {
            Optional<NumericItemViewModel> foundItem = updater.Lookup(physioId);
            // An existing view model is updated in place, so its selection and drag state survive
            // a value update.
            if (foundItem.HasValue)
            {
                foundItem.Value.Numeric = item;
            }
            else
            {
                updater.AddOrUpdate(new NumericItemViewModel(item, physioId, IsDragDropMode, AreNumericPressable, _bedSubscriber.SubscriptionInfo, this));
            }
        }

        private bool IsNumericPressable(MobileNumeric numeric)
        {
            // Only tiles whose first attribute has PhysioId 150020 or 192668 can open controls.
            return numeric != null && AreNumericPressable && numeric.NumericAttributes[0].PhysioId.IsOneOf(150020u, 192668u);
        }

        private Unit InvokeNumericControlImpl(MobileNumericControl control)
        {
            List<MobileNumericAction> actions = new List<MobileNumericAction>();
            MobileNumericAction action = new MobileNumericAction { ControlId = control.ControlId, LimitType = MobileNumericControlLimitTypes.DefaultLimit };
            actions.Add(action);
            // The control is sent for the numeric chosen by the last long press.
            _bedSubscriber.InvokeNumericControl(SelectedNumeric.Id.ToString(), actions);
            return Unit.Default;
        }

        private void DisposeTimerSubscription()
        {
            ServerResponseTimerSubscription?.Dispose();
            // Resetting to null hides the loading indicator and marks no request as pending.
            ServerResponseTimerSubscription = default;
        }

        private void RemoveBedSubscriber()
        {
            // The lock keeps this teardown from running at the same time as Dispose.
            lock (_lock)
            {
                _bedSubscriptionDisposables.Clear();
                _bedSubscriber = null;
                SelectedNumeric = null;
                _drawableNumericsCache.Clear();
            }
        }

        protected override void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                // The guard lets a repeated Dispose call do nothing.
                if (isCalledByUser && !_isDisposed)
                {
                    RemoveBedSubscriber();
                    _patientIdDisposables.Dispose();
                    _bedSubscriptionDisposables.Dispose();
                    ServerResponseTimerSubscription?.Dispose();
                    _isDisposed = true;
                }
            }
        }
    }
}
