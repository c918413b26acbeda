using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A user of the event system, with the status and device it is reachable on and the zones it
    /// is assigned to.
    /// </summary>
    [Serializable]
    public class EventUser
    {
        public Guid Id { get; set; } = Guid.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public UserStatuses UserStatus { get; set; } = UserStatuses.Unknown;

        public bool IsConnected { get; set; }

        public string Number { get; set; } = string.Empty;

        public MobileDeviceTypes DeviceType { get; set; } = MobileDeviceTypes.Unknown;

        public EventInstitutionList Assignments { get; set; } = new EventInstitutionList();
    }
}
