using System;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A role on a zone or bed, the users who hold it and the delegates standing in for them, keyed
    /// by the id of the delegating user.
    /// </summary>
    [Serializable]
    public class EventRole
    {
        public EventRole()
            : this(string.Empty)
        {
        }

        public EventRole(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public EventUserList UserList { get; set; } = new EventUserList();

        public Dictionary<Guid, EventUser> Delegates { get; set; } = new Dictionary<Guid, EventUser>();
    }
}
