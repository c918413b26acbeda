using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Requests the staff assignments of the user. Beds are only sent for the units listed in RequestedUnitIds.
    /// </summary>
    public class StaffAssignmentsGetRequest : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets the ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Ids of the units whose beds are wanted.
        /// </summary>
        public List<string> RequestedUnitIds { get; set; } = new List<string>();

        /// <summary>
        /// Gets session key used for encrypting/decrypting message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.StaffAssignmentsGetRequest;

        public bool IsEncrypted { get { return false; } }

        /// <summary>
        /// Format version.
        /// </summary>
        public double V { get; set; } = 1.0;
    }
}
