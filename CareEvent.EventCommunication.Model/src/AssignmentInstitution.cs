using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// An institution in a StaffAssignmentsResponse.
    /// </summary>
    public class AssignmentInstitution
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public List<AssignmentUnit> Units { get; set; } = new List<AssignmentUnit>();
    }

    /// <summary>
    /// A unit with the unit roles the user may hold, the roles offered on its beds and, when
    /// LocationsIncluded, its beds.
    /// </summary>
    public class AssignmentUnit
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public List<AssignmentUnitRole> UnitRoles { get; set; } = new List<AssignmentUnitRole>();

        public List<AssignmentLocationRole> LocationRoles { get; set; } = new List<AssignmentLocationRole>();

        public bool LocationsIncluded { get; set; }

        public List<AssignmentLocation> Locations { get; set; } = new List<AssignmentLocation>();
    }

    public class AssignmentUnitRole
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// True when the user holds this role.
        /// </summary>
        public bool IsAssigned { get; set; }
    }

    public class AssignmentLocationRole
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// A bed of a unit, the ids of the roles the user holds on it and of the roles the user
    /// cannot take there.
    /// </summary>
    public class AssignmentLocation
    {
        public string Id { get; set; } = string.Empty;

        public string Label { get; set; } = string.Empty;

        public string MobileLabel { get; set; } = string.Empty;

        public string PatientId { get; set; } = string.Empty;

        public string PatientDisplayName { get; set; } = string.Empty;

        public bool IsFavorite { get; set; }

        public List<string> AssignedRoles { get; set; } = new List<string>();

        public List<string> UnavailableRoles { get; set; } = new List<string>();

        /// <summary>
        /// The label shown for the bed: MobileLabel, or Label when there is none.
        /// </summary>
        public string GetDisplayBedLabel()
        {
            return string.IsNullOrEmpty(MobileLabel) ? Label : MobileLabel;
        }
    }

    /// <summary>
    /// The role changes of one unit or bed, by id.
    /// </summary>
    public class AssignmentChangeUpdates
    {
        public string Id { get; set; } = string.Empty;

        public List<string> AssignedRoleIds { get; set; } = new List<string>();

        public List<string> UnassignedRoleIds { get; set; } = new List<string>();
    }
}
