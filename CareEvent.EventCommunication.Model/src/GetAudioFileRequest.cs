/*
 * Asks for an audio file by ringtone Guid, together with a request id and session key, and
 * converts that to and from XML. The three values are written as child elements of a
 * GetAudioFileRequest element. FromXml matches the children by name, so their order is free and
 * unknown elements are skipped. A child that is absent leaves its field unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetAudioFileRequest : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;
        /// <summary>
        /// ToXml writes RingtoneId even when this is still Guid.Empty, so every request carries the
        /// element.
        /// </summary>
        private Guid _requestedRingtone = Guid.Empty;

        public GetAudioFileRequest()
        { }

        public GetAudioFileRequest(string requestId)
        {
            _requestId = requestId;
        }
        public Guid RequestedRingtone
        {
            get => _requestedRingtone;
            set => _requestedRingtone = value;
        }

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.GetAudioFileRequest;

        public string RequestId => _requestId;

        public string SessionKey
        {
            get => _sessionKey;
            set => _sessionKey = value;
        }

        public bool IsEncrypted => false;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("GetAudioFileRequest");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("SessionKey", _sessionKey);
            writer.WriteElementString("RingtoneId", _requestedRingtone.ToString());
            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement("GetAudioFileRequest");
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        _sessionKey = reader.ReadElementContentAsString();
                        break;
                    case "RingtoneId":
                        // The Guid constructor throws FormatException when the text is not a Guid,
                        // including an empty RingtoneId element, so a malformed id aborts the
                        // whole read.
                        _requestedRingtone = new Guid(reader.ReadElementContentAsString());
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Consumes </GetAudioFileRequest> once the loop stops on it.
            reader.ReadEndElement();
        }
        #endregion
    }
}
