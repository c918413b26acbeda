using System;
using System.Collections.Generic;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// A row of the staff assignments list: a unit, a bed or the delegation warning. Rows sort
    /// through CompareTo.
    /// </summary>
    public interface IAssignmentItemViewModel : IComparable
    {
        AssignmentItemViewType ItemType { get; }

        string ItemId { get; }

        bool SetRoleAsAssigned(string roleId, string unitId);

        void FavoriteAllBedsInUnit(string unitId);

        void ProcessClearAssignments(IEnumerable<string> unitIds);

        void ResetAssignmentsToServer();

        /// <summary>
        /// Adds this row's changes to the request; true when there were any.
        /// </summary>
        bool GetAssignmentChanges(ref StaffAssignmentsUpdateRequest updates);
    }
}
