using System;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// An institution of the topology: its zones (units), beds and roles.
    /// </summary>
    [Serializable]
    public class EventInstitution
    {
        public EventInstitution(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<string> Aliases { get; set; } = new List<string>();

        public EventZoneList Zones { get; set; } = new EventZoneList();

        public bool IsAssigned { get; set; }
    }
}
