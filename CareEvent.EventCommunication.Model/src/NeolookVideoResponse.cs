using System;
using System.Xml.Serialization;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Response with neolook video settings.
    /// </summary>
    public class NeolookVideoResponse : IJsonEventMessage
    {
        /// <summary>
        /// Gets tha ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the result of the request.
        /// </summary>
        public NeolookResultCode Result { get; set; }

        /// <summary>
        /// Empty until set; read together with Result, since Result reports the outcome of the
        /// request.
        /// </summary>
        public string NeolookUrl { get; set; } = string.Empty;

        /// <summary>
        /// Gets session key used for encrypting/decryptin message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        /// <summary>
        /// Fixed per class; IsEncrypted is false, so the URL is sent without encryption.
        /// </summary>
        public EventMessages Type { get; } = EventMessages.NeolookVideoResponse;

        /// <summary>
        /// Gets is message encrypted.
        /// If 'true' Session key will be added to message when sending outside and removed when message is received.
        /// </summary>
        public bool IsEncrypted { get { return false; } }


        /// <summary>
        /// format version. Should be updated when DB format is changed.
        /// </summary>
        public double V { get; set; } = 1.0;

    }
}
