using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Reply to the staff assignment requests, with the assignments of the units concerned.
    /// </summary>
    public class StaffAssignmentsResponse : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets the ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        public AssignmentResultCode Result { get; set; } = AssignmentResultCode.Success;

        public List<AssignmentInstitution> Institutions { get; set; } = new List<AssignmentInstitution>();

        /// <summary>
        /// Names of the units or beds the server could not update.
        /// </summary>
        public List<string> FailUpdates { get; set; } = new List<string>();

        /// <summary>
        /// Gets session key used for encrypting/decrypting message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.StaffAssignmentsResponse;

        public bool IsEncrypted { get { return false; } }

        /// <summary>
        /// Format version.
        /// </summary>
        public double V { get; set; } = 1.0;
    }
}
