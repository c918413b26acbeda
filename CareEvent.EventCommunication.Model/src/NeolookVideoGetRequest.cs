using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Request Neolook Video settings.
    /// </summary>
    public class NeolookVideoGetRequest : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets tha ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// With InstitutionName, identifies the bed whose video settings are requested.
        /// </summary>
        public string BedLabel { get; set; } = string.Empty;

        public string InstitutionName { get; set; } = string.Empty;

        /// <summary>
        /// Gets session key used for encrypting/decryptin message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.NeolookVideoGetRequest;

        /// <summary>
        /// Not encrypted, so the session key is not added to or removed from the message.
        /// </summary>
        public bool IsEncrypted { get { return false; } }

        /// <summary>
        /// Format version. Should be updated when DB format is changed.
        /// </summary>
        public double V { get; set; } = 1.1;

    }
}
