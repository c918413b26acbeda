/*
 * Stands in the assignment list as a warning row with a message and one command that opens the
 * my-status screen through the base commands. The item operations are no-ops: it reports no
 * changes, and SetRoleAsAssigned returns true so it does not turn an all-assigned result false.
 */
using System.Collections.Generic;
using System.Reactive;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    public class DelegationWarningViewModel : ReactiveUI.ReactiveObject, IAssignmentItemViewModel
    {
        public const string Id = nameof(DelegationWarningViewModel);

        public ReactiveUI.ReactiveCommand<Unit, Unit> NavigateToMyStatusCommand { get; }

        public string WarningMessage { get; set; } = string.Empty;

        public DelegationWarningViewModel(IBaseStaffAssignmentsViewModelCommands baseCommands)
        {
            NavigateToMyStatusCommand = ReactiveUI.ReactiveCommand.Create(() =>
            {
                baseCommands.NavitateToMyStatus();
            });
        }

        public AssignmentItemViewType ItemType => AssignmentItemViewType.DelegationWarning;

        /// <summary>
        /// Every instance uses the same fixed id, the class name.
        /// </summary>
        public string ItemId { get; } = Id;

        public void ProcessClearAssignments(IEnumerable<string> unitIds) { }

        public void ResetAssignmentsToServer() { }
        public bool SetRoleAsAssigned(string roleId, string unitId) => true;

        public void FavoriteAllBedsInUnit(string unitId) { }

        public bool GetAssignmentChanges(ref StaffAssignmentsUpdateRequest updates) => false;

        /// <summary>
        /// Compares as smaller than anything, placing the warning ahead of the other items.
        /// </summary>
        public int CompareTo(object obj) => -1;
    }
}
