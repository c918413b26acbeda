using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Changes the user's roles on units and beds and the user's favorite beds.
    /// </summary>
    public class StaffAssignmentsUpdateRequest : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets the ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        public List<AssignmentChangeUpdates> UnitUpdates { get; set; } = new List<AssignmentChangeUpdates>();

        public List<AssignmentChangeUpdates> LocationUpdates { get; set; } = new List<AssignmentChangeUpdates>();

        /// <summary>
        /// Ids of beds to add to the favorites.
        /// </summary>
        public List<string> AddedFavoriteLocations { get; set; } = new List<string>();

        /// <summary>
        /// Ids of beds to remove from the favorites.
        /// </summary>
        public List<string> RemovedFavoriteLocations { get; set; } = new List<string>();

        /// <summary>
        /// Gets session key used for encrypting/decrypting message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.StaffAssignmentsUpdateRequest;

        public bool IsEncrypted { get { return false; } }

        /// <summary>
        /// Format version.
        /// </summary>
        public double V { get; set; } = 1.0;
    }
}
