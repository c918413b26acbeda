using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Request Location settings.
    /// </summary>
    public class LocationSettingsGetRequest : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets tha ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// With InstitutionName, identifies the bed whose settings are requested.
        /// </summary>
        public string BedLabel { get; set; } = string.Empty;

        public string InstitutionName { get; set; } = string.Empty;

        /// <summary>
        /// Gets session key used for encrypting/decryptin message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        /// <summary>
        /// Fixed per class; IsEncrypted is false, so the message is sent without encryption.
        /// </summary>
        public EventMessages Type { get; } = EventMessages.LocationSettingsGetRequest;

        public bool IsEncrypted { get { return false; } }
        
        /// <summary>
        /// Format version. Should be updated when DB format is changed.
        /// </summary>
        public double V { get; set; } = 1.1;


    }
}
