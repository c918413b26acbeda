/*
 * Keeps the ordered, filtered list of wave item view models for one bed by combining the server's
 * wave configuration with per-patient order and hidden-wave settings. Each server config fills a
 * source list of physio ids and a server order. The settings for the current patient and bed are
 * merged with that order into FinalSortOrderList and a removed-wave list, which drive the Sort and
 * Filter stages of a DynamicData pipeline bound to DisplayedWavesCollection. Reordering, hiding,
 * re-adding and resetting write to the settings manager, and the lists follow through its settings
 * watch. OnViewVisible starts the subscriptions and the bed subscription; OnViewHidden stops them
 * and empties the server list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Collections.ObjectModel;

namespace Zentevik.CareTouch.Business
{
    public class MultiPhysioWavesViewModel : BaseViewModel, IDragDropAdapterHelper, IPhysioItemCommands, ISimplePopupMenuItemClickHandler
    {
        private readonly IScheduler _mainScheduler;
        private readonly ISimplePopupMenuViewer _popupViewer;
        /// <summary>
        /// Physio ids from the latest server config; cleared on disconnect, hide and dispose, which
        /// disposes every item built from it.
        /// </summary>
        private readonly SourceList<uint> _availableServerWavesList = new SourceList<uint>();
        /// <summary>
        /// Ids the patient settings mark as removed that are also in the server order; it feeds
        /// both the display filter and the add-waves popup.
        /// </summary>
        private readonly SourceList<uint> _settingsRemovedWavesList = new SourceList<uint>();
        private readonly ISingleBedSubscriberHandle _subscriberHandle;
        private readonly MobilityConnectionService _mobilityConnection;
        private readonly SettingsMgr _settingsMgr;
        private string _patientId = string.Empty;
        private string _bedId = string.Empty;
        private readonly PatientPhysioSettingType _patientPhysioSetting = PatientPhysioSettingType.Waves;
        /// <summary>
        /// Labels by physio id, written from each config and read when building popup items.
        /// </summary>
        private readonly Dictionary<uint, string> _physioIdToLabelDictionary = new Dictionary<uint, string>();
        private readonly ReadOnlyObservableCollection<SinglePhysioWaveItemViewModel> _displayedWavesViewCollection;
        /// <summary>
        /// Cleared on each patient change so the previous patient's settings subscriptions stop.
        /// </summary>
        private readonly CompositeDisposable _patientIdDisposables = new CompositeDisposable();

        /// <summary>
        /// Zero means no selection, as set by SetSelectedPosition(-1).
        /// </summary>
        [Reactive]
        private uint SelectedPhysioId { get; set; }

        [Reactive]
        private IList<uint> ServerSortOrderList { get; set; } = new List<uint>();

        /// <summary>
        /// The patient's saved order followed by any remaining server ids; each new value replaces
        /// the sort comparer.
        /// </summary>
        [Reactive]
        private IList<uint> FinalSortOrderList { get; set; } = new List<uint>();
        
        [Reactive]
        public bool IsDragDropMode { get; set; }


        [ObservableAsProperty]
        public int VisibleWavesCount { get; }

        [ObservableAsProperty]
        public bool IsAddWavesButtonVisible { get; }

        [Reactive]
        public bool IsResetWavesButtonVisible { get; private set; }

        public ReadOnlyObservableCollection<SinglePhysioWaveItemViewModel> DisplayedWavesCollection => _displayedWavesViewCollection;

        public ReactiveCommand<Unit, Unit> ResetPhysioWavesCommand { get; }

        public ReactiveCommand<Unit, Unit> ShowAvailableWavesCommand { get; }

        public MultiPhysioWavesViewModel(BedSubscriptionInfo subscriptionInfo, ISimplePopupMenuViewer popupViewer)
            : this(subscriptionInfo, popupViewer, RxApp.MainThreadScheduler, MobilityConnectionService.Instance, SettingsMgr.Instance, new SingleWavePhysioDataMgrFactory())
        {
        }

        public MultiPhysioWavesViewModel(BedSubscriptionInfo subscriptionInfo,
            ISimplePopupMenuViewer popupViewer,
            IScheduler mainScheduler,
            MobilityConnectionService mobilityConnection,
            SettingsMgr settingsMgr, SingleWavePhysioDataMgrFactory factory)
        {
            _mainScheduler = mainScheduler;
            _mobilityConnection = mobilityConnection;
            _settingsMgr = settingsMgr;
            _popupViewer = popupViewer;

            // The Wave format is set on the CloneJson result; items below still receive the
            // original subscriptionInfo.
            var waveSubscriptionInfo = subscriptionInfo.CloneJson();
            waveSubscriptionInfo.DataFormat = MobileDataFormats.Wave;

            _subscriberHandle = _mobilityConnection.GetBedSubscriber(waveSubscriptionInfo);


            // StartWithEmpty gives the filter a predicate that hides nothing before the removed
            // list first changes.
            var filteredPhysioIds = _settingsRemovedWavesList.Connect()
                .StartWithEmpty()
                .ToCollection()
                .Select(GetFilterFunc);

            // An empty order list is skipped, so items stay unsorted (the starting comparer finds
            // them all equal) until the first server config or patient settings arrive.
            var sortConfiguration = this
                .WhenAnyValue(x => x.FinalSortOrderList)
                .Where(x => x.Count != 0)
                .Select(GetSortComparer);

            // Each server id becomes an item created with the current drag mode and selection.
            // DisposeMany sits before Filter, so items hidden by settings stay alive and only
            // items leaving the server list are disposed. Results are bound on the main scheduler.
            _availableServerWavesList.Connect()
                .Transform(physioId => new SinglePhysioWaveItemViewModel(subscriptionInfo, physioId, IsDragDropMode, physioId == SelectedPhysioId, this, factory))
                .DisposeMany()
                .Filter(filteredPhysioIds)
                .Sort(GetSortComparer(new uint[0]), comparerChanged: sortConfiguration)
                .ObserveOn(_mainScheduler)
                .Bind(out _displayedWavesViewCollection)
                .Subscribe()
                .DisposeWith(Disposables);

            _displayedWavesViewCollection
                .ToObservableChangeSet()
                .ToCollection()
                .Select(x => x.Count)
                .ToPropertyEx(this, x => x.VisibleWavesCount)
                .DisposeWith(Disposables);

            // Pushes selection to items already shown; new items get theirs when constructed.
            this.WhenAnyValue(x => x.SelectedPhysioId)
                .Subscribe(selectedPhysioId =>
                {
                    _displayedWavesViewCollection.ForEach(x => { x.IsSelected = (x.PhysioId == selectedPhysioId); });
                })
                .DisposeWith(Disposables);

            // On any change of drag mode, displayed items or reset-button visibility, every item
            // gets the drag mode, and only the last item gets a lower margin when drag mode and
            // the reset button are both on. With three items, drag on and reset visible, only
            // index 2 gets the margin.
            Observable.CombineLatest(
                    this.WhenAnyValue(x => x.IsDragDropMode),
                    _displayedWavesViewCollection.ToObservableChangeSet().ToCollection(),
                    this.WhenAnyValue(x => x.IsResetWavesButtonVisible),
                    (isDragDropMode, visibleWaves, isResetWavesVisible) =>
                    {

                        for (var i = 0; i < visibleWaves.Count; i++)
                        {
                            var singleItem = visibleWaves.ElementAt(i);

                            singleItem.IsDragDropMode = isDragDropMode;

                            singleItem.ShouldDisplayLowerMargin = (isDragDropMode &
                                                                    isResetWavesVisible &
                                                                    (i == (visibleWaves.Count - 1)));
                        }

                        return Unit.Default;
                    })
                .Subscribe()
                .DisposeWith(Disposables);


            // The add button needs at least one hidden wave and either drag mode or no visible
            // waves. Drag off, two visible, one hidden gives false; drag off, none visible, one
            // hidden gives true.
            this.WhenAnyValue(x => x.IsDragDropMode)
                .CombineLatest(_settingsRemovedWavesList.CountChanged,
                    this.WhenAnyValue(x => x.VisibleWavesCount),
                    (isDragDropMode, hiddenWavesCount, visibleWavesCount) => (isDragDropMode || visibleWavesCount == 0) && hiddenWavesCount > 0)
                .ToPropertyEx(this, x => x.IsAddWavesButtonVisible)
                .DisposeWith(Disposables);

            ResetPhysioWavesCommand = ReactiveCommand.Create(() =>
            {
                // Only the settings are reset; the displayed list reacts through the settings
                // watch set up in OnPatientIdChanged.
                _settingsMgr.ResetPatientPhysioSettings(_patientId, _bedId, _patientPhysioSetting);
            });

            ShowAvailableWavesCommand = ReactiveCommand.Create(() =>
            {
                // Popup items get ItemIds 0, 1, 2… in the order of the removed list.
                var id = 0;

                _settingsRemovedWavesList.Connect().Transform<uint, ISimplePopupMenuItem>((physioId) => new PhysioDataPopupMenuItem()
                        { ItemId = id++, Name = _physioIdToLabelDictionary[physioId], PhysioId = physioId })
                    .Bind(out var itemsCollectToDisplay).Subscribe();

                _popupViewer.ShowSimplePopupMenu(itemsCollectToDisplay, this);
            });
        }

        /// <summary>
        /// All these subscriptions live only while the view is visible; observers are attached
        /// before the bed subscription starts.
        /// </summary>
        public override void OnViewVisible()
        {
            this.WhenAnyValue(x => x._subscriberHandle.BedSubscriber.PatientId)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnPatientIdChanged)
                .DisposeWith(HiddenStateDisposables);

            _subscriberHandle.BedSubscriber.WhenAnyValue(x => x.PhysioConfig)
                .Where(x => x != null)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnPhysioConfigReceived)
                .DisposeWith(HiddenStateDisposables);

            _mobilityConnection.WhenAnyValue(x => x.ConnectionStatus)
                .ObserveOn(_mainScheduler)
                .Subscribe(OnConnectionStatusChanged)
                .DisposeWith(HiddenStateDisposables);

            _subscriberHandle.Subscribe();
        }

        /// <summary>
        /// Drag mode is left off for the next showing. Clearing the server list disposes every item
        /// and empties the display.
        /// </summary>
        public override void OnViewHidden()
        {
            if (IsDragDropMode)
            {
                IsDragDropMode = false;
            }

            _subscriberHandle.Unsubscribe();
            _availableServerWavesList.Clear();
        }

        /// <summary>
        /// Collects waves in display order from items that have a data manager; items without one
        /// are skipped, so list indexes need not match display positions.
        /// </summary>
        public List<MobileWave[]> GetAllWavesData()
        {
            var allWaves = new List<MobileWave[]>();
            foreach (var singleWaveItem in DisplayedWavesCollection)
            {
                if (singleWaveItem.PhysioDataManager != null)
                {
                    allWaves.Add(singleWaveItem.PhysioDataManager.AllManagedWaves.ToArray());
                }
            }

            return allWaves;
        }

        private void OnPatientIdChanged(string newPatientId)
        {
            _patientId = newPatientId;
            _bedId = _subscriberHandle.BedSubscriber.CurrentSubscribedBedId;
            // Drops the previous patient's subscriptions before building new ones for the new
            // patient and bed.
            _patientIdDisposables.Clear();

            var patientSettingsKey =
                PatientPhysioDataSettings.GetUniqueSettingsKey(_patientId, _bedId, _patientPhysioSetting);

            // The leading synthetic Remove lets CombineLatest produce a value, and so apply the
            // server order, before any saved settings for this key appear.
            var patientSettingChanged = _settingsMgr.PatientPhysioOrder.Watch(patientSettingsKey)
                .StartWith(new Change<PatientPhysioDataSettings, string>(ChangeReason.Remove, String.Empty, null));

            patientSettingChanged.CombineLatest(this.WhenAnyValue(x => x.ServerSortOrderList), (patientSettings, serverOrder) =>
                {
                    // No saved settings: use the server order and hide nothing.
                    if (patientSettings.Reason == ChangeReason.Remove)
                    {
                        SetSortOrder(serverOrder);
                        _settingsRemovedWavesList.Clear();
                    }
                    else
                    {
                        // Saved order first, then server ids it lacks. Saved [5,2] with server
                        // [1,2,3] gives [5,2,1,3]; 5 stays in the order even though no item exists
                        // for it.
                        var finalSortOrder = new List<uint>(patientSettings.Current.OrderedPhysioIds);
                        foreach(var x in serverOrder)
                        {
                            if (!finalSortOrder.Contains(x))
                            {
                                finalSortOrder.Add(x);
                            }
                        }

                        SetSortOrder(finalSortOrder);

                        // Intersecting with the server order keeps ids absent from the current
                        // config out of the removed list and the popup.
                        var physioIdsRemoved = patientSettings.Current.RemovedPhysioIds.Intersect(serverOrder);

                        _settingsRemovedWavesList.EditDiff(physioIdsRemoved);
                    }

                    return Unit.Default;
                })
                .Subscribe()
                .DisposeWith(_patientIdDisposables);


            // The reset button needs saved settings with a non-empty order or removed list, plus
            // drag mode or no visible waves.
            this.WhenAnyValue(x => x.IsDragDropMode)
                .CombineLatest(patientSettingChanged,
                    this.WhenAnyValue(x => x.VisibleWavesCount),
                    (isDragDropMode, patientSettings, visibleWavesCount) =>
                    {
                        var shouldShow = patientSettings.Reason != ChangeReason.Remove &&
                                         (patientSettings.Current.OrderedPhysioIds.Count > 0 ||
                                          patientSettings.Current.RemovedPhysioIds.Count > 0);
                        return (isDragDropMode || visibleWavesCount == 0) & shouldShow;
                    })
                .Subscribe(isVisible =>
                {
                    IsResetWavesButtonVisible = isVisible;
                })
                .DisposeWith(_patientIdDisposables);
        }

        private void OnPhysioConfigReceived(MobilePhysioData newConfig)
        {
            List<uint> physioIdsToAdd = new List<uint>();
            // The cast requires Waves to be a List<MobileWave> at runtime. Each wave's first
            // attribute supplies its id and label.
            foreach(var wave in (List<MobileWave>)newConfig.Waves)
            {
                var waveInfo = wave.WaveAttributes.First();
                physioIdsToAdd.Add(waveInfo.PhysioId);
                _physioIdToLabelDictionary[waveInfo.PhysioId] = waveInfo.Label;
            }

            // EditDiff adds and removes only the differences, so items for waves still present are
            // kept, not rebuilt. Setting ServerSortOrderList afterwards re-runs the settings
            // merge.
            _availableServerWavesList.EditDiff(physioIdsToAdd);
            ServerSortOrderList = physioIdsToAdd;
        }

        private void OnConnectionStatusChanged(ConnectionStatuses status)
        {
            // Other statuses leave the list as it is; waves return with the next config.
            if (status == ConnectionStatuses.Disconnected)
            {
                _availableServerWavesList.Clear();
            }
        }

        private Func<SinglePhysioWaveItemViewModel, bool> GetFilterFunc(IReadOnlyCollection<uint> filteredWaves)
        {
            return itemModel =>
            {
                return !filteredWaves.Contains(itemModel.PhysioId);
            };
        }

        /// <summary>
        /// Items compare by their position in orderedWaves. With an empty order, every pair gets
        /// the same index, so all compare equal.
        /// </summary>
        private IComparer<SinglePhysioWaveItemViewModel> GetSortComparer(IEnumerable<uint> orderedWaves)
        {
            return new GenericComparer<SinglePhysioWaveItemViewModel>((x, y) =>
            {
                var indexOfX = orderedWaves.IndexOf(x.PhysioId);
                var indexOfY = orderedWaves.IndexOf(y.PhysioId);

                return indexOfX.CompareTo(indexOfY);
            });
        }

        private void SetSortOrder(IList<uint> newSortOrder)
        {
            // Assigning an equal list would still raise a change and re-sort, so identical orders
            // are ignored.
            if (!newSortOrder.SequenceEqual(FinalSortOrderList))
            {
                FinalSortOrderList = newSortOrder;
            }
        }

        protected override void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                // Patient subscriptions, server items and the bed handle are released before the
                // base disposal.
                _patientIdDisposables.Dispose();
                _availableServerWavesList.Clear();
                _subscriberHandle.Dispose();
            }

            base.Dispose(isCalledByUser);
        }

        /// <summary>
        /// from and to are display positions. The full display order, with the move applied, is
        /// saved to settings, and the display reorders when that change flows back. Always returns
        /// true.
        /// </summary>
        public bool OnItemMove(int from, int to)
        {
            var allPhysioIds = DisplayedWavesCollection.Select(x => x.PhysioId).ToList();
            var movedList = new List<uint>(allPhysioIds).ToList();
            movedList.MoveItem(from, to);

            _settingsMgr.SetSortOrder(_patientId, _bedId, movedList, _patientPhysioSetting);
            return true;
        }

        public void OnItemRemove(int position)
        {
            // position indexes the displayed (filtered, sorted) collection, not the server list.
            var physioId = _displayedWavesViewCollection[position].PhysioId;
            _settingsMgr.SetPhysioIdAsRemoved(_patientId, _bedId, physioId, _patientPhysioSetting);
        }

        public void SetSelectedPosition(int position)
        {
            if (position == -1)
            {
                SelectedPhysioId = 0;
            }
            else
            {
                SelectedPhysioId = _displayedWavesViewCollection[position].PhysioId;
            }
        }

        /// <summary>
        /// Same effect as OnItemRemove, but by id instead of display position.
        /// </summary>
        public void RemovePhysioItem(uint physioId)
        {
            _settingsMgr.SetPhysioIdAsRemoved(_patientId, _bedId, physioId, _patientPhysioSetting);
        }

        public void GetAvailableControls(object physioObject)
        {
            
        }

        public bool OnPopupMenuItemClicked(ISimplePopupMenuItem menuItem)
        {
            // The cast relies on the popup being filled by ShowAvailableWavesCommand with
            // PhysioDataPopupMenuItem instances.
            var physioMenuItem = (PhysioDataPopupMenuItem)menuItem;
            
            // Marks the wave included in settings; the removed-waves list and filter follow from
            // the settings watch.
            _settingsMgr.SetPhysioIdAsIncluded(_patientId, _bedId, physioMenuItem.PhysioId, _patientPhysioSetting);

            return true;
        }
    }
}
