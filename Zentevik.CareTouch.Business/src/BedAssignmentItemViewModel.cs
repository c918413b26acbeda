/*
 * Presents one bed in the staff-assignment list with its bed, patient, unit and institution
 * labels, plus a keyed cache of role items that the view reads through RoleItemsCollection. The
 * constructor creates the commands and then calls UpdateBed, which can run again on each server
 * refresh and returns the labels of role updates that failed. The favorite flag is kept twice: the
 * local value the user changes and the last server value. GetAssignmentChanges compares the two
 * and gathers each role's assigned and unassigned ids into the outgoing request. CompareTo orders
 * beds by institution, unit and bed name, and puts a bed after a unit row with the same
 * institution and unit.
 */
using CareEvent.EventCommunication.Model;
using DynamicData;
using Zentevik.CareTouch.InfoObjects;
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

namespace Zentevik.CareTouch.Business
{
	public class BedAssignmentItemViewModel : ReactiveObject, IAssignmentItemViewModel, IDisposable
	{
		private readonly IBaseStaffAssignmentsViewModelCommands _baseCommands;
		private readonly AuthenticationMgr _authMgr;

		/// <summary>
		/// Keyed by each role item's ItemId. Only UpdateRoles edits it; the view reads it through
		/// _roleItemsCollection.
		/// </summary>
		private readonly SourceCache<RoleItemViewModel, string> _rolesCache;
		private readonly ReadOnlyObservableCollection<RoleItemViewModel> _roleItemsCollection;
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		private bool _isFavoriteBed;
		[Reactive] public bool IsFavoriteBed 
		{ 
			get => _isFavoriteBed;
			private set => this.RaiseAndSetIfChanged(ref _isFavoriteBed, value);
		}

		/// <summary>
		/// Last favorite value reported by the server. IsFavoriteBed is the local value, and a
		/// difference between the two is a pending change.
		/// </summary>
		private  bool _isFavoriteBedServer;
		[Reactive] public bool IsFavoriteBedServer 
		{ 
			get => _isFavoriteBedServer;
			private set => this.RaiseAndSetIfChanged(ref _isFavoriteBedServer, value);
		}

		private string _bedName;
		[Reactive] public string BedName 
		{ 
			get => _bedName;
			private set => this.RaiseAndSetIfChanged(ref _bedName, value);
		}

		private string _locationDisplayName;
		[Reactive] public string LocationDisplayName 
		{ 
			get => _locationDisplayName; 
			private set => this.RaiseAndSetIfChanged(ref _locationDisplayName, value);
		}

		private string _patientName;
		[Reactive] public string PatientName 
		{ 
			get => _patientName; 
			private set => this.RaiseAndSetIfChanged(ref _patientName, value);
		}

		private string _institutionName;
		[Reactive] public string InstitutionName 
		{ 
			get => _institutionName; 
			private set => this.RaiseAndSetIfChanged(ref _institutionName, value);
		}

		public ReadOnlyObservableCollection<RoleItemViewModel> RoleItemsCollection => _roleItemsCollection;

		public ReactiveCommand<Unit, Unit> NavigateToBedInfoCommand { get; }

		public ReactiveCommand<Unit, Unit> ToggleFavoriteBedCommand { get; }

		public ReactiveCommand<Unit, Unit> FavoriteAllBedsInUnitCommand { get; }

		public string UnitName { get; private set; }

		public string UnitId { get; private set; }

		public string PatientId { get; private set; }

		public BedAssignmentItemViewModel(AssignmentLocation location, AssignmentUnit unit, AssignmentInstitution institution,
			IBaseStaffAssignmentsViewModelCommands baseCommands, AuthenticationMgr authMgr)
		{
			_baseCommands = baseCommands;
			_authMgr = authMgr;
			ItemId = location.Id;

			// DisposeMany disposes each role item when it leaves the cache.
			_rolesCache = new SourceCache<RoleItemViewModel, string>(x => x.ItemId);
			// The subscription is held in _disposables, so disposing this view model ends the
			// binding to _roleItemsCollection.
			_rolesCache.Connect().Bind(out _roleItemsCollection).DisposeMany().Subscribe().DisposeWith(_disposables);

			// Changes only the local flag and leaves the server value as it is, so
			// GetAssignmentChanges reports the toggle.
			ToggleFavoriteBedCommand = ReactiveCommand.Create(() => { IsFavoriteBed = !IsFavoriteBed; });
			// UnitId is read when the command runs, so it uses the unit from the latest UpdateBed.
			FavoriteAllBedsInUnitCommand = ReactiveCommand.Create(() => { _baseCommands.FavoriteAllBedsInUnit(UnitId); });
			NavigateToBedInfoCommand = ReactiveCommand.Create(() =>
			{
				// Names and PatientId are read when the command runs, but BedLabel and
				// MobileBedLabel come from the location captured by the constructor, not from
				// later UpdateBed calls.
				_baseCommands.NavitateToBedInfo(new SinglePatientViewArguments
				{
					InitialSelectedTab = SinglePatientViewTabs.Information,
					BedInfo = new BedSubscriptionInfo
					{
						InstitutionName = InstitutionName,
						UnitLabel = UnitName,
						BedLabel = location.Label,
						MobileBedLabel = location.MobileLabel
					},
					PatientId = PatientId,
					PatientDisplayName = PatientName
				});
			});

			// Runs after the commands exist. UpdateBed sets UnitId before it calls UpdateRoles,
			// which passes UnitId to each new role item.
			UpdateBed(location, unit, institution);
		}

		public List<string> UpdateBed(AssignmentLocation location, AssignmentUnit unit, AssignmentInstitution institution)
		{
			BedName = location.GetDisplayBedLabel();
			PatientName = location.PatientDisplayName;
			PatientId = location.PatientId;
			// Example: BedName "12" and patient "Doe" give "12: Doe"; a null or empty patient name
			// gives just "12".
			LocationDisplayName = string.IsNullOrEmpty(location.PatientDisplayName) ? BedName : $"{BedName}: {location.PatientDisplayName}";
			UnitName = unit.Name;
			UnitId = unit.Id;
			InstitutionName = institution.Name;

			// The local flag takes the server value only when no local change is pending. Example:
			// the user favorites a bed (local true, server false) and a refresh still reports
			// false, so local stays true and the change stays pending. If the refresh reports
			// true, both flags become true and nothing is pending.
			if (IsFavoriteBed == IsFavoriteBedServer)
				IsFavoriteBed = location.IsFavorite;

			IsFavoriteBedServer = location.IsFavorite;

			return UpdateRoles(unit.LocationRoles, location);
		}

		/// <summary>
		/// Reconciles the cache with the unit's role list in one Edit batch. Example: the cache
		/// holds {A, B} and roles are [B, C]; B is updated in place, C is added and A is removed.
		/// It returns "bed label - role name" for each existing role whose in-place update reported
		/// false.
		/// </summary>
		List<string> UpdateRoles(List<AssignmentLocationRole> roles, AssignmentLocation location)
		{
			var failedBedUpdates = new List<string>();

			_rolesCache.Edit(source =>
			{
				// A copy of the current keys. Each id that appears in roles is struck out, and the
				// ids left over are removed at the end.
				var keepRoles = new List<string>(source.Keys);

				foreach (var role in roles)
				{
					keepRoles.Remove(role.Id);

					var foundRole = source.Lookup(role.Id);
					// UpdateLocationRole runs only for an existing, non-null item. A true result
					// keeps that item as it is.
					if (foundRole.HasValue && foundRole.Value != null && foundRole.Value.UpdateLocationRole(role, location))
					{
						continue;
					}
					else if (foundRole.HasValue && foundRole.Value != null)
					{
						// A failed update keeps the old item in the cache and records its label
						// for the caller.
						failedBedUpdates.Add($"{location.GetDisplayBedLabel()} - {role.Name}");
						continue;
					}

					// Also reached when the lookup finds a null entry. AddOrUpdate replaces it
					// under the same key.
					source.AddOrUpdate(new RoleItemViewModel(role, location, _authMgr, _baseCommands, UnitId));
				}

				source.RemoveKeys(keepRoles);
			});

			return failedBedUpdates;
		}

		public AssignmentItemViewType ItemType => AssignmentItemViewType.Bed;

		public string ItemId { get; }

		public void ProcessClearAssignments(IEnumerable<string> unitIds)
		{
			// An empty list clears every bed. Otherwise only beds whose UnitId is listed are
			// cleared. Both favorite flags are reset, so no favorite change is pending afterward.
			if (!unitIds.Any() || unitIds.Contains(UnitId))
			{
				IsFavoriteBed = false;
				IsFavoriteBedServer = false;

				_roleItemsCollection.ForEach(x => x.ProcessClearAssignments());
			}
		}

		public void ResetAssignmentsToServer()
		{
			// Resets only the role items. The favorite flags are left unchanged.
			_roleItemsCollection.ForEach(x => x.ResetRoleAssignment());
		}

		/// <summary>
		/// Adds to the caller's request and returns true when it adds anything. A location entry is
		/// added only if some role reported an assigned or unassigned id. A favorite difference
		/// adds ItemId to the added or removed favorites list.
		/// </summary>
		public bool GetAssignmentChanges(ref StaffAssignmentsUpdateRequest updates)
		{
			var foundChanges = false;
			var bedChanges = new AssignmentChangeUpdates { Id = ItemId };

			// Each role item writes its ids into the shared bedChanges through ref.
			_roleItemsCollection.ForEach(x => x.GetAssignmentChanges(ref bedChanges));

			if (bedChanges.AssignedRoleIds.Count > 0 || bedChanges.UnassignedRoleIds.Count > 0)
			{
				updates.LocationUpdates.Add(bedChanges);
				foundChanges = true;
			}

			if (IsFavoriteBed != IsFavoriteBedServer)
			{
				if (IsFavoriteBed)
				{
					updates.AddedFavoriteLocations.Add(ItemId);
				}
				else
				{
					updates.RemovedFavoriteLocations.Add(ItemId);
				}

				foundChanges = true;
			}

			return foundChanges;
		}

		/// <summary>
		/// A bed in a different unit returns true without touching its roles. No roles also gives
		/// true.
		/// </summary>
		public bool SetRoleAsAssigned(string roleId, string unitId)
		{
			var areAllAssigned = true;

			if (StringHelper.IsEqual(UnitId, unitId))
			{
				// &= evaluates its right side every time, so every role item is updated even after
				// one returns false.
				_roleItemsCollection.ForEach(x => areAllAssigned &= x.SetRoleAsAssigned(roleId));
			}

			return areAllAssigned;
		}

		/// <summary>
		/// Sets only the local flag, so the change is reported as an added favorite until the
		/// server value matches.
		/// </summary>
		public void FavoriteAllBedsInUnit(string unitId)
		{
			if (StringHelper.IsEqual(UnitId, unitId))
			{
				IsFavoriteBed = true;
			}
		}

		public int CompareTo(object obj)
		{
			if (obj is BedAssignmentItemViewModel bedElement)
			{
				var instNameCmpResult = StringHelper.AlphaNumericCompare(InstitutionName, bedElement.InstitutionName);
				if (instNameCmpResult == 0)
				{
					var unitNameCmpResult = StringHelper.AlphaNumericCompare(UnitName, bedElement.UnitName);
					return unitNameCmpResult == 0 ? StringHelper.AlphaNumericCompare(BedName, bedElement.BedName) : unitNameCmpResult;
				}
				else
				{
					return instNameCmpResult;
				}
			}
			else if (obj is UnitAssignmentItemViewModel unitViewModel)
			{
				var instNameCmpResult = StringHelper.AlphaNumericCompare(InstitutionName, unitViewModel.InstitutionName);
				if (instNameCmpResult == 0)
				{
					var unitNameCmpResult = StringHelper.AlphaNumericCompare(UnitName, unitViewModel.UnitName);
					// With equal institution and unit names this returns 1, so the bed sorts after
					// the unit row that heads it.
					return unitNameCmpResult == 0 ? 1 : unitNameCmpResult;
				}
				else
				{
					return instNameCmpResult;
				}
			}
			else
			{
				// Any other type, including null, compares as greater.
				return 1;
			}
		}

		#region Disposing

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The IsDisposed check makes repeated Dispose calls do nothing after the first.
			if (!_disposables.IsDisposed && disposing)
			{
				_disposables.Dispose();
			}
		}

		#endregion
	}
}
