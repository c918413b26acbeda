using System;
using CareEvent.EventCommunication.Model;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Tracks one role's local assigned state against the last server state. Any difference between
    /// the two is a pending change. The item is built from either a unit role or a location role.
    /// </summary>
    public class RoleItemViewModel : ReactiveObject, IDisposable
    {
        private readonly AuthenticationMgr _authMgr;
        private readonly CompositeDisposable _disposables;
        private readonly ObservableAsPropertyHelper<bool> _isAssignedStateModified;
        private readonly ObservableAsPropertyHelper<bool> _isEnabled;
        [Reactive]
        public bool IsEnabledStateServer { get; private set; }
        [ObservableAsProperty]
        public bool IsAssignedStateModified => _isAssignedStateModified?.Value ?? false;
        [ObservableAsProperty]
        public bool IsEnabled => _isEnabled?.Value ?? false;
        [Reactive]
        public string RoleName { get; private set; }
        [Reactive]
        public bool IsAssignedState {get; private set;}
        [Reactive]
        public bool IsAssignedStateServer {get; private set;}

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AssignCommand { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AssignAllCommand { get; set; }
        public string ItemId { get; set; }

        /// <summary>
        ///  Dispose objects defined inside this class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeat Dispose call returns early because the composite already reports itself
            // disposed.
            if (_disposables.IsDisposed)
                return;

            // None of fields declared in this class are unmanaged
            // The following part is required when unmanaged objects are defined inside this class
            if (disposing)
            {
                _disposables.Dispose();
            }
        }

        public RoleItemViewModel(AssignmentUnitRole unitRole, AuthenticationMgr authMgr, IBaseStaffAssignmentsViewModelCommands baseCommands, string unitId) : this(unitRole, null, null, authMgr, baseCommands, unitId)
        {}

        public RoleItemViewModel(AssignmentLocationRole locationRole, AssignmentLocation location, AuthenticationMgr authMgr, IBaseStaffAssignmentsViewModelCommands baseCommands, string unitId) : this(null, locationRole, location, authMgr, baseCommands, unitId)
        { }

        /// <summary>
        /// Unit roles are always treated as available. A pending local edit is kept; otherwise the
        /// local state takes the server value. The server value is recorded last, so the modified
        /// check sees the previous one.
        /// </summary>
        public void UpdateUnitRole(AssignmentUnitRole unitRole)
        {
            // Set data
            RoleName = unitRole.Name;

            // Mark the enable state as the server value.
            IsEnabledStateServer = true;

            if (!IsAssignedStateModified || !IsEnabledStateServer)
            {
                // Set UI assigned state with server value.
                IsAssignedState = unitRole.IsAssigned;
            }

            // Mark the assigned state as that of the server.
            IsAssignedStateServer = unitRole.IsAssigned;
        }

        /// <summary>
        /// Update the ViewModel to match the Model.
        /// </summary>
        /// <param name="locationRole"> The new model. </param>
        /// <param name="location"> The location the role is associated with. </param>
        /// <returns> Whether the UI should be enabled or not. </returns>
        public bool UpdateLocationRole(AssignmentLocationRole locationRole, AssignmentLocation location)
        {
            // Returns false only when a local assignment is dropped because the server now marks
            // the role unavailable.
            bool uiEnabled = true;

            // Set data
            RoleName = locationRole.Name;

            // Mark the enable state as the server value.
            IsEnabledStateServer = !location.UnavailableRoles.Contains(locationRole.Id);

            // The default assigned state defined by the server.
            bool serverAssignedState = location.AssignedRoles.Contains(locationRole.Id);

            // This reads the previous server value, because IsAssignedStateServer is only updated
            // below. A local unassignment, or a local assignment of a role that is still
            // available, stays pending.
            if (!IsAssignedStateModified)
            {
                // No modification in assignments, update to server state.
                IsAssignedState = serverAssignedState;
            }
            else if(IsAssignedState && !IsEnabledStateServer)
            {
                // Server has marked the role as not available, but information was modified locally.
                // Set UI enable state to false as the comms think it's needed to resend this information.
                uiEnabled = false;
                
                // Local state overwrites, so we need to reset the assigned state.
                IsAssignedState = serverAssignedState;
            }

            // Mark the assigned state as that of the server.
            IsAssignedStateServer = serverAssignedState;

            // Enable state is as returned by the server.
            return uiEnabled;
        }

        /// <summary>
        /// Mark role as unassigned as ClearAssignments requires unassignement.
        /// Note that marking the UnitRoles as unassigned is just for local
        /// purpose, future update of local info will determine the actual
        /// role state based on the server response later.
        /// </summary>
        public void ProcessClearAssignments()
        {
            // Both values are set false so the role does not count as modified.
            // GetAssignmentChanges reports nothing for it until the next server update.
            IsAssignedState = false;
            IsAssignedStateServer = false;
        }

        /// <summary>
        /// Reset role assignment to the state stored at the last mqtt message.
        /// </summary>
        public void ResetRoleAssignment()
        {
            // Discards any local edit, so IsAssignedStateModified becomes false.
            IsAssignedState = IsAssignedStateServer;
        }

        /// <summary>
        /// Compare the model to the viewmodel to determine the required change.
        /// </summary>
        /// <param name="assignmentChanges"> The changes to be sent to the server. </param>
        public void GetAssignmentChanges(ref AssignmentChangeUpdates assignmentChanges)
        {
            // Only modified roles contribute, and each adds its ItemId to exactly one of the two
            // lists. Both lists must be non-null.
            if (IsAssignedStateModified)
            {
                // Assignment state has changed, add to update list.
                if (IsAssignedState)
                {
                    assignmentChanges.AssignedRoleIds.Add(ItemId);
                }
                else
                {
                    assignmentChanges.UnassignedRoleIds.Add(ItemId);
                }
            }
        }

        /// <summary>
        /// Sets the role as assigned if the id matches.
        /// Fallthrough instead of return is intentional.
        /// </summary>
        /// <param name="roleId"> id of the role to set. </param>
        /// <returns> whether to disable the checkbox or not. </returns>
        public bool SetRoleAsAssigned(string roleId)
        {
            // Any other id leaves this role untouched and returns true. A matching id returns
            // false only when the role is disabled, and then no assignment is made.
            if (ItemId == roleId)
            {
                if (IsEnabled)
                {
                    IsAssignedState = true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private RoleItemViewModel(AssignmentUnitRole unitRole, AssignmentLocationRole locationRole, AssignmentLocation location,
            AuthenticationMgr authMgr, IBaseStaffAssignmentsViewModelCommands baseCommands, string unitId)
        {
            // The observers are created before the initial values are set, so the assignments
            // below already drive IsAssignedStateModified and IsEnabled. Setting both states equal
            // starts the role unmodified.
            _authMgr = authMgr;
            _disposables = new CompositeDisposable();

            // Observe if IsAssignedState is changed
            _isAssignedStateModified = this
                .WhenAnyValue(x => x.IsAssignedState, x => x.IsAssignedStateServer)
                .Select((x) =>
                {
                    var (isAssignedLocally, isAssignedServer) = x;
                    return isAssignedLocally != isAssignedServer;
                })
                .ToProperty(this, vm => vm.IsAssignedStateModified);

            // Observe conditions to judge enable state of the role
            _isEnabled = _authMgr
                .WhenAnyValue(x => x.DelegateStatus)
                .CombineLatest(this.WhenAnyValue(x => x.IsEnabledStateServer), (delegateStatus, serverEnabled) =>
                    !delegateStatus.IsOneOf(DelegationStatuses.None, DelegationStatuses.Watching) && serverEnabled)
                .ToProperty(this, vm => vm.IsEnabled);

            // A null unitRole selects the location-role path, which then needs locationRole and
            // location to be non-null.
            if (unitRole != null)
            {
                // Set data
                RoleName = unitRole.Name;

                ItemId = unitRole.Id;
                IsEnabledStateServer = true;
                IsAssignedState = unitRole.IsAssigned;
                IsAssignedStateServer = unitRole.IsAssigned;
                // Create command
                AssignCommand = ReactiveCommand.Create(() => { IsAssignedState = !IsAssignedState; });
                AssignAllCommand = ReactiveCommand.Create(() => { baseCommands.SetRoleAsAssigned(ItemId, unitId); });
                // The helpers go into the composite so that Dispose ends their subscriptions.
                _disposables.Add(_isAssignedStateModified);
                _disposables.Add(_isEnabled);

            }
            else
            {
                // Set data
                RoleName = locationRole.Name;

                ItemId = locationRole.Id;
                // The role is available unless listed in UnavailableRoles, and assigned when
                // listed in AssignedRoles.
                IsEnabledStateServer = !location.UnavailableRoles.Contains(ItemId);
                IsAssignedState = location.AssignedRoles.Contains(ItemId);
                IsAssignedStateServer = location.AssignedRoles.Contains(ItemId);

                // Create command
                AssignCommand = ReactiveCommand.Create(() => { IsAssignedState = !IsAssignedState; });
                AssignAllCommand = ReactiveCommand.Create(() => { baseCommands.SetRoleAsAssigned(ItemId, unitId); });
                _disposables.Add(_isAssignedStateModified);
                _disposables.Add(_isEnabled);

            }
        }
    }
}
