using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Removes the user from every role of the given units, or of all units when Units is empty.
    /// </summary>
    public class StaffAssignmentsClearRequest : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets the ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Ids of the units to clear; empty clears all.
        /// </summary>
        public List<string> Units { get; set; } = new List<string>();

        /// <summary>
        /// Gets session key used for encrypting/decrypting message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.StaffAssignmentsClearRequest;

        public bool IsEncrypted { get { return false; } }

        /// <summary>
        /// Format version.
        /// </summary>
        public double V { get; set; } = 1.0;
    }
}
