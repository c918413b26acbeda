using System;
using System.Collections.Generic;
using System.Linq;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A bed: its labels, phone number, aliases, roles and the patient in it.
    /// </summary>
    [Serializable]
    public class EventLocation
    {
        public EventLocation()
            : this(string.Empty)
        {
        }

        public EventLocation(string label)
        {
            Label = label;
        }

        public string Label { get; set; }

        public string MobileLabel { get; set; } = string.Empty;

        public string Number { get; set; } = string.Empty;

        public EventPatient Patient { get; set; } = new EventPatient();

        public EventLocationAliasList Aliases { get; set; } = new EventLocationAliasList();

        /// <summary>
        /// The names of Aliases.
        /// </summary>
        public List<string> AliasNames => Aliases.Select(x => x.Name).ToList();

        public EventRoleList Roles { get; set; } = new EventRoleList();

        /// <summary>
        /// The names of Roles.
        /// </summary>
        public List<string> RoleNames => Roles.Select(x => x.Name).ToList();

        /// <summary>
        /// The label shown for the bed: MobileLabel, or Label when there is none.
        /// </summary>
        public string GetDisplayBedLabel()
        {
            return string.IsNullOrEmpty(MobileLabel) ? Label : MobileLabel;
        }
    }

    /// <summary>
    /// The patient in a bed.
    /// </summary>
    [Serializable]
    public class EventPatient
    {
        public string PatientId { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string PrimaryId { get; set; } = string.Empty;

        /// <summary>
        /// DateTime.MinValue when unknown.
        /// </summary>
        public DateTime Dob { get; set; } = DateTime.MinValue;

        public EventPatientIdsToValueDictionary PatientIds { get; set; } = new EventPatientIdsToValueDictionary();
    }

    [Serializable]
    public class EventLocationAlias
    {
        public EventLocationAlias(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string Number { get; set; } = string.Empty;
    }
}
