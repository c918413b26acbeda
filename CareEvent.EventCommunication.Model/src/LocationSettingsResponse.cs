namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Response with location settings.
    /// </summary>
    public class LocationSettingsResponse : IJsonEventMessage
    {
        /// <summary>
        /// Gets tha ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Whether the client shows a video tab for the requested location.
        /// </summary>
        public bool IsVideoTabAvailable { get; set; }

        /// <summary>
        /// Gets session key used for encrypting/decryptin message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        /// <summary>
        /// Gets the communication message type.
        /// </summary>
        public EventMessages Type { get; } = EventMessages.LocationSettingsResponse;

        /// <summary>
        /// Gets is message encrypted.
        /// If 'true' Session key will be added to message when sending outside and removed when message is received.
        /// </summary>
        public bool IsEncrypted { get { return false; } }
        
        /// <summary>
        /// Format version. Should be updated when DB format is changed.
        /// </summary>
        public double V { get; set; } = 1.1;

    }
}
