/*
 * Represents one unit as a row in a staff-assignment list, holding its name, institution,
 * expansion state and a keyed cache of per-role child view models. The constructor sets defaults,
 * loads the unit through UpdateUnit and then binds the role cache to a read-only collection; later
 * UpdateUnit calls reconcile roles by id so existing children are updated in place. Commands
 * forward toggle, clear and navigation requests to the shared commands object. Assignment queries
 * and change collection fan out to each role child, and their results are combined per unit.
 */
using CareEvent.EventCommunication.Model;
using DynamicData;
using DynamicData.Binding;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Zentevik.CareTouch.Business
{
    #region UnitAssignmentItemViewModel

    public class UnitAssignmentItemViewModel : ReactiveObject, IAssignmentItemViewModel, IComparable, IDisposable
    {
        private readonly IBaseStaffAssignmentsViewModelCommands _commands;
        private readonly AuthenticationMgr _authMgr;
        /// <summary>
        /// Keyed by each role view model's ItemId, while UpdateRoles looks entries up by the
        /// incoming role's Id, so the two must match for in-place updates and removals to work.
        /// </summary>
        private readonly SourceCache<RoleItemViewModel, string> _rolesCache = new SourceCache<RoleItemViewModel, string>(x => x.ItemId);
        private readonly ReadOnlyObservableCollection<RoleItemViewModel> _roleItemsCollection;

        #region Protected Methods

        /// <summary>
        /// The IsDisposed check makes repeated calls do nothing; disposing the composite ends the
        /// cache binding.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposables.IsDisposed)
            {
                if (disposing)
                {
                    this.Disposables.Dispose();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reconciles the cache with the incoming list in one Edit, so subscribers see a single
        /// change set. Every current key starts as a removal candidate and is spared when its id
        /// arrives. Example: cache holds A and B, roles are B and C, so B is updated, C added and A
        /// removed.
        /// </summary>
        private void UpdateRoles(List<AssignmentUnitRole> roles)
        {
            this._rolesCache.Edit(source =>
            {
                List<string> removals = new List<string>(source.Keys);

                foreach (AssignmentUnitRole role in roles)
                {
                    removals.Remove(role.Id);
                    var existingItem = source.Lookup(role.Id);
                    // An entry that exists but holds null is replaced with a new view model rather
                    // than updated.
                    if (existingItem.HasValue && existingItem.Value != null)
                    {
                        existingItem.Value.UpdateUnitRole(role);
                    }
                    else
                    {
                        source.AddOrUpdate(new RoleItemViewModel(role, this._authMgr, this._commands, this.ItemId));
                    }
                }

                source.RemoveKeys(removals);
            });
        }

        #endregion

        #region Constructor

        public UnitAssignmentItemViewModel(AssignmentUnit unit,
                                           string institutionName,
                                           IBaseStaffAssignmentsViewModelCommands commands,
                                           AuthenticationMgr authMgr,
                                           bool isExpanded = false)
        {
            ClearAllButtonText = Resources.Resx.AppResx.StaffAssignmentsClearUnit;
            UnitName = string.Empty;
            InstitutionName = string.Empty;
            this.Disposables = new CompositeDisposable();
            ItemId = string.Empty;

            this._commands = commands;
            this._authMgr = authMgr;

            // Must be set before UpdateUnit, because new role view models are built with
            // this.ItemId.
            ItemId = unit.Id;

            UpdateUnit(unit, institutionName);

            // Runs after UpdateUnit has filled the cache; Connect emits the existing entries
            // first, so the bound collection still starts with them. DisposeMany disposes role
            // view models when they leave the cache or when this subscription is disposed.
            this._rolesCache.Connect().Bind(out this._roleItemsCollection).DisposeMany().Subscribe().DisposeWith(Disposables);

            IsToggleIconExpanded = isExpanded;

            this.ToggleShowBedsCommand = ReactiveCommand.Create(() =>
            {
                this.IsToggleIconExpanded = !this.IsToggleIconExpanded;
                // The spinner shows only when expanding a unit whose locations are not yet loaded;
                // UpdateUnit hides it once data arrives with locations included.
                this.IsLoadingIndicatorVisible = (this.IsToggleIconExpanded && !this.AreLocationsIncluded);
                commands.ToggleUnitExpand(unit.Id, !this.AreLocationsIncluded);
            });

            this.ClearAllCommand = ReactiveCommand.Create(() =>
            {
                // Uses the id and name of the unit passed at construction, not the UnitName from
                // later updates.
                commands.ClearUnitAssignments(unit.Id, unit.Name);
            });

            this.NavigateToUnitInfoCommand = ReactiveCommand.Create(() => 
            {
                commands.NavitateToUnitInfo(this.UnitName, this.InstitutionName);
            });
        }

        #endregion

        #region Public Methods

        public void UpdateUnit(AssignmentUnit unit, string institutionName)
        {
            this.UnitName = unit.Name;
            this.AreLocationsIncluded = unit.LocationsIncluded;
            this.InstitutionName = institutionName;

            // Only ever turns an already visible indicator off. Example: expanded without
            // locations gives true, and an update with LocationsIncluded true sets it to false.
            if (this.IsLoadingIndicatorVisible)
            {
                this.IsLoadingIndicatorVisible = !this.AreLocationsIncluded;
            }

            UpdateRoles(unit.UnitRoles);
        }
        #endregion

        #region Binding Properties

        [Reactive]
        public string ClearAllButtonText { get; private set; }
        [Reactive]
        public string UnitName { get; private set; }
        [Reactive]
        public string InstitutionName { get; private set; }
        [Reactive]
        public bool IsToggleIconExpanded { get; private set; }
        [Reactive]
        public bool AreLocationsIncluded { get; private set; }
        [Reactive]
        public bool IsLoadingIndicatorVisible { get; private set; }
        [Reactive]
        public bool IsInstitutionNameVisible { get; set; }
        public ReadOnlyObservableCollection<RoleItemViewModel> RoleItemsCollection => this._roleItemsCollection;
        public ReactiveCommand<Unit, Unit> ToggleShowBedsCommand { get; }
        public ReactiveCommand<Unit, Unit> ClearAllCommand { get; }
        public ReactiveCommand<Unit, Unit> NavigateToUnitInfoCommand { get; }
        public CompositeDisposable Disposables { get; }

        #endregion

        #region Inferface Methods

        public AssignmentItemViewType ItemType
        {
            get
            {
                return AssignmentItemViewType.Unit;
            }
        }

        public string ItemId { get; }

        /// <summary>
        /// The unitId argument is not used. The non-short-circuit &amp;= still calls every role,
        /// and the result is true only if all return true, including when there are no roles.
        /// </summary>
        public bool SetRoleAsAssigned(string roleId, string unitId)
        {
            bool areAllAssigned = true;

            this._roleItemsCollection.ForEach(x =>
            {
                areAllAssigned &= x.SetRoleAsAssigned(roleId);
            });

            return areAllAssigned;
        }

        public void FavoriteAllBedsInUnit(string unitId)
        {

        }

        public void ProcessClearAssignments(IEnumerable<string> unitIds)
        {
            // An empty id list means clear for every unit.
            if (!unitIds.Any() || unitIds.Contains(this.ItemId))
            {
                this._roleItemsCollection.ForEach(x => x.ProcessClearAssignments());
            }
        }

        public void ResetAssignmentsToServer()
        {
            this._roleItemsCollection.ForEach(x => x.ResetRoleAssignment());
        }

        /// <summary>
        /// Gathers every role's changes under this unit's id and adds them to the request only when
        /// at least one role was assigned or unassigned.
        /// </summary>
        public bool GetAssignmentChanges(ref StaffAssignmentsUpdateRequest updates)
        {
            AssignmentChangeUpdates unitChanges = new AssignmentChangeUpdates();
            unitChanges.Id = this.ItemId;

            this._roleItemsCollection.ForEach(x =>
            {
                x.GetAssignmentChanges(ref unitChanges);
            });

            if (unitChanges.AssignedRoleIds.Count > 0 || unitChanges.UnassignedRoleIds.Count > 0)
            {
                updates.UnitUpdates.Add(unitChanges);
                return true;
            }

            return false;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Orders by institution name, then unit name. Two units with equal names return 1, never
        /// 0. A unit and a bed with the same institution and unit return -1, so the unit sorts
        /// before its beds. Any other object sorts before this one.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is UnitAssignmentItemViewModel)
            {
                var unit = (UnitAssignmentItemViewModel)obj;

                int result = this.InstitutionName.AlphaNumericCompare(unit.InstitutionName);

                if (result == 0)
                {
                    result = this.UnitName.AlphaNumericCompare(unit.UnitName);
                    return (result == 0) ? 1 : result;
                }

                return result;
            }
            else if (obj is BedAssignmentItemViewModel)
            {
                var bed = (BedAssignmentItemViewModel)obj;

                int result = this.InstitutionName.AlphaNumericCompare(bed.InstitutionName);

                if (result == 0)
                {
                    result = this.UnitName.AlphaNumericCompare(bed.UnitName);
                    return (result == 0) ? -1 : result; // units take higher precedence than beds
                }

                return result;
            }

            return 1; // this is greater
        }

        #endregion

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion
}
