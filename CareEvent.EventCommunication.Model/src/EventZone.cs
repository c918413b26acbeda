using System;
using System.Collections.Generic;
using System.Linq;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A zone (unit) of an institution with its beds and the roles staffed for the whole zone.
    /// </summary>
    [Serializable]
    public class EventZone
    {
        public EventZone(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<string> Aliases { get; set; } = new List<string>();

        public EventLocationList Locations { get; set; } = new EventLocationList();

        public EventRoleList Roles { get; set; } = new EventRoleList();

        /// <summary>
        /// The names of Roles.
        /// </summary>
        public List<string> RoleNames => Roles.Select(x => x.Name).ToList();

        public bool IsAssigned { get; set; }
    }

    /// <summary>
    /// A zone together with the name of its institution.
    /// </summary>
    [Serializable]
    public class ExtendedEventZone : EventZone
    {
        public ExtendedEventZone(string name)
            : base(name)
        {
        }

        public string InstitutionName { get; set; } = string.Empty;
    }
}
