/*
 * Keeps application settings in memory and writes every change back through the provider. On
 * construction it loads the stored values first, then subscribes to four reactive properties, the
 * per-patient physio settings cache and the pending event id list. Each store is moved onto one
 * ordered scheduler, so writes run one at a time in the order the changes happened. The public
 * mutators only edit the in-memory collections, and persistence follows from the change
 * notifications they raise. The load comes first because the skip counts in the subscriptions
 * depend on values already being present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
namespace Zentevik.CareTouch.Business
{

    public class SettingsMgr : ReactiveObject, IComponentResolvable
    {
        /// <summary>
        /// Resolved from the component resolver the first time Instance is read, not when the type
        /// loads.
        /// </summary>
        private static readonly Lazy<SettingsMgr> _lazy = new Lazy<SettingsMgr>(() => ComponentResolver.Resolve<SettingsMgr>());
        public static SettingsMgr Instance => _lazy.Value;
        
        private readonly IScheduler _orderedScheduler;
        private readonly CareTouchProvider _provider;

        /// <summary>
        /// An EventLoopScheduler runs its work on a single dedicated thread, which gives the
        /// ordered, off-caller writes the other constructor expects.
        /// </summary>
        public SettingsMgr() : this(new EventLoopScheduler(), CareTouchProvider.Instance)
        {
        }

        /// <summary>
        ///  The class constructor.
        /// </summary>
        /// <param name="orderedTaskScheduler">the scheduler, which controls the order of executing tasks, it  is used inside the class to asynchronously save the values to the local DB</param>
        /// <param name="provider">the provider used to read and store the settings</param>
        public SettingsMgr(IScheduler orderedTaskScheduler, CareTouchProvider provider)
        {
            _orderedScheduler = orderedTaskScheduler;
            _provider = provider;
            GetSettingsFromDb();

            // WhenAnyValue emits the current value on subscribe; Skip(1) drops that value so the
            // setting just loaded is not stored again.
            this.WhenAnyValue(x => x.BedSectorViewType)
                .Skip(1)
                .ObserveOn(_orderedScheduler)
                .Subscribe(x =>
                {
                    _provider.StoreAssignmentsViewType(x);
                });

            this.WhenAnyValue(x => x.AssignmentScreenColumnCount)
                .Skip(1)
                .ObserveOn(_orderedScheduler)
                .Subscribe(x =>
                {
                    _provider.StoreAppSetting(ApplicationSettingType.AssignmentScreenColumkCount, x);
                });

            this.WhenAnyValue(x => x.PushToken)
                .Skip(1)
                .ObserveOn(_orderedScheduler)
                .Subscribe(x =>
                {
                    _provider.StoreAppSetting(ApplicationSettingType.PushToken, x);
                });

            this.WhenAnyValue(x => x.IsAppRestartedForPendingEvents)
                .Skip(1)
                .ObserveOn(_orderedScheduler)
                .Subscribe(x =>
                {
                    _provider.StoreAppSetting(ApplicationSettingType.AppRestarted, x);
                });


            // With a loaded cache, Skip(1) drops the first changeset, which is the snapshot of
            // the settings read from the store. An empty cache emits no first changeset.
            PatientPhysioOrder.Connect().Skip(_patientToPhysioOrder.Count > 0 ? 1 : 0).ObserveOn(_orderedScheduler).ForEachChange(x =>
            {
                // A Remove change deletes the stored row by key; every other change reason writes
                // the whole item.
                if (x.Reason == ChangeReason.Remove)
                {
                    _provider.DeletePatientPhysioSetting(x.Current.UniqueSettingsKey);
                }
                else
                {
                    _provider.StorePatientPhysioSetting(x.Current);
                }
            }).Subscribe();


            // With no Skip, the ids loaded from the store are written back once on subscribe. Each
            // change rewrites the full list: for example "a", "" and "b" are stored as "a,b", and
            // an empty list stores an empty string.
            _eventsIdList.Connect().ToCollection().ObserveOn(_orderedScheduler).Subscribe(events =>
                {
                    if (events.Count == 0)
                    {
                        _provider.StoreAppSetting(ApplicationSettingType.FilteredEventsIds, String.Empty);
                    }
                    else
                    {
                        var list = events.Where(y => !string.IsNullOrEmpty(y));
                        var toSave = String.Join(",",list);
                        _provider.StoreAppSetting(ApplicationSettingType.FilteredEventsIds, toSave);
                    }
                }
            );
        }
        private readonly SourceCache<PatientPhysioDataSettings, string> _patientToPhysioOrder = new SourceCache<PatientPhysioDataSettings, string>(x => x.UniqueSettingsKey);
        public IObservableCache<PatientPhysioDataSettings, string> PatientPhysioOrder => _patientToPhysioOrder.AsObservableCache() ;

        /// <summary>
        /// The key combines patient, bed and setting type, so one patient can hold separate orders
        /// per bed and per type.
        /// </summary>
        public void SetSortOrder(string patientId, string bedId, IList<uint> newSortOrder, PatientPhysioSettingType patientPhysioSettingType)
        {
            var settingId = PatientPhysioDataSettings.GetUniqueSettingsKey(patientId, bedId, patientPhysioSettingType);
           _patientToPhysioOrder.Edit(source =>
            {
               var item = source.Lookup(settingId);
               if (item.HasValue)
               {
                   // The existing item is changed in place; the AddOrUpdate call is what raises
                   // the change that makes the subscriber persist it.
                   item.Value.OrderedPhysioIds = newSortOrder;
                   source.AddOrUpdate(item.Value);
               }
               else
               {
                   var newItem = new PatientPhysioDataSettings() { PatientId = patientId, BedId = bedId, OrderedPhysioIds = newSortOrder, PhysioSettingType = patientPhysioSettingType};
                    source.AddOrUpdate(newItem);
               }
                
               
            });
        }

        public void SetPhysioIdAsRemoved(string patientId, string bedId, uint removedId, PatientPhysioSettingType patientPhysioSettingType)
        {
            var settingId = PatientPhysioDataSettings.GetUniqueSettingsKey(patientId, bedId, patientPhysioSettingType);
            _patientToPhysioOrder.Edit(source =>
            {
                var item = source.Lookup(settingId);
                if (item.HasValue)
                {
                    // An id that is already marked removed leaves the item untouched, so no change
                    // and no store are produced.
                    if (!item.Value.RemovedPhysioIds.Contains(removedId))
                    {
                        item.Value.OrderedPhysioIds.Remove(removedId);
                        item.Value.RemovedPhysioIds.Add(removedId);
                        source.AddOrUpdate(item.Value);
                    }
                    
                }
                else
                {
                    // A new item gets only the removed id; its ordered list stays as the type's
                    // default.
                    var newItem = new PatientPhysioDataSettings() { PatientId = patientId, BedId = bedId, PhysioSettingType = patientPhysioSettingType };
                    newItem.RemovedPhysioIds.Add(removedId);                 
                    source.AddOrUpdate(newItem);
                }
            });
        }

        public void SetPhysioIdAsIncluded(string patientId, string bedId, uint includedId, PatientPhysioSettingType patientPhysioSettingType)
        {
            var settingId = PatientPhysioDataSettings.GetUniqueSettingsKey(patientId, bedId, patientPhysioSettingType);
            _patientToPhysioOrder.Edit(source =>
            {
                var item = source.Lookup(settingId);
                if (item.HasValue)
                {
                    // Nothing happens when no item exists or the id is not marked removed. For
                    // example, ordered [3, 1] and removed [5]: including 5 gives ordered [3, 1, 5]
                    // and removed empty. With an empty ordered list, the id is only taken off the
                    // removed list.
                    if (item.Value.RemovedPhysioIds.Contains(includedId))
                    {
                        item.Value.RemovedPhysioIds.Remove(includedId);
                        if (item.Value.OrderedPhysioIds.Count > 0)
                        {
                            item.Value.OrderedPhysioIds.Add(includedId);
                        }
                        
                        source.AddOrUpdate(item.Value);
                    }

                }
            });
        }

        public void ResetPatientPhysioSettings(string patientId, string bedId, PatientPhysioSettingType patientPhysioSettingType)
        {
            var settingId = PatientPhysioDataSettings.GetUniqueSettingsKey(patientId, bedId, patientPhysioSettingType);
            // Removing the key raises a Remove change, so the stored row is deleted as well; an
            // absent key produces no change.
            _patientToPhysioOrder.RemoveKey(settingId);
        }

        private readonly SourceList<string> _eventsIdList = new SourceList<string>();

        public void SetEventIdAsIncluded(string eventId)
        {
            // Keeps the list free of duplicates, so each id is joined into the stored string at
            // most once.
            if (!_eventsIdList.Items.Contains(eventId))
            {
                _eventsIdList.Add(eventId);
            }          
        }

        public void SetEventIdAsRemoved(string eventId)
        {
            _eventsIdList.Remove(eventId);
        }

        public List<string> GetPendingEvents()
        {
            // Returns a copy, so callers can change it without touching the tracked list.
            return _eventsIdList.Items.ToList();
        }

        public void ResetEventsList()
        {
            // Clearing yields an empty collection, which the subscriber stores as an empty string.
            _eventsIdList.Clear();
        }

        public void GetSettingsFromDb()
        {
            BedSectorViewType = _provider.GetAssignmentsViewType();
            var appSettings = _provider.GetAppStringSettings(ApplicationSettingType.AssignmentScreenColumkCount, ApplicationSettingType.PushToken, ApplicationSettingType.FilteredEventsIds, ApplicationSettingType.AppRestarted);          
            // A missing or unparseable column count falls back to the default argument of 1.
            AssignmentScreenColumnCount = appSettings.TryGetInt(ApplicationSettingType.AssignmentScreenColumkCount, 1);
            PushToken = appSettings[ApplicationSettingType.PushToken];
            IsAppRestartedForPendingEvents = appSettings.TryGetBool(ApplicationSettingType.AppRestarted, false);
            // The indexer result is split directly, so this entry must be a non-null string. Empty
            // entries are dropped, so ",a,,b" loads as "a" and "b".
            var eventIds = appSettings[ApplicationSettingType.FilteredEventsIds].Split(new []{','},StringSplitOptions.RemoveEmptyEntries).ToList();
            _eventsIdList.AddRange(eventIds);
            var settings = _provider.GetPatientPhysioSettings();
            // EditDiff makes the cache match the stored settings: keys that are absent are
            // removed, and an item under an existing key counts as changed only when its PatientId
            // differs.
            _patientToPhysioOrder.EditDiff(settings, (x, y) => x.PatientId == y.PatientId);
        }

        /// <summary>
        /// Reactive weaves change notification into the setter, which is what the WhenAnyValue
        /// subscriptions observe.
        /// </summary>
        [Reactive] public virtual BedSectorDisplayType BedSectorViewType { get; set; }

        [Reactive]
        public int AssignmentScreenColumnCount { get; set; }

        [Reactive] public string PushToken
        {
            get;
            set;
        }

        [Reactive]
        public bool IsAppRestartedForPendingEvents
        {
            get;
            set;
        }
    }
}
