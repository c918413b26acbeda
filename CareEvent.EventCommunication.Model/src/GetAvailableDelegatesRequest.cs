/*
 * Asks for the available delegates, carrying only a request id and session key, and converts that
 * to and from XML. FromXml is strict: it expects RequestId and then SessionKey in exactly the
 * order ToXml writes them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetAvailableDelegatesRequest : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        public GetAvailableDelegatesRequest()
        { }

        public GetAvailableDelegatesRequest(string requestId)
        {
            _requestId = requestId;
        }

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.GetAvailableDelegatesRequest;

        public string RequestId => _requestId;

        public string SessionKey
        {
            get => _sessionKey;
            set => _sessionKey = value;
        }

        public bool IsEncrypted => false;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("GetAvailableDelegatesRequest");
            writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("SessionKey", _sessionKey);
            writer.WriteEndElement();
        }

        public void FromXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement("GetAvailableDelegatesRequest");
            // ReadElementString throws XmlException when the current element has a different name.
            // A missing or reordered child, or an extra element before the end tag, therefore
            // stops the read.
            _requestId = reader.ReadElementString("RequestId");
            _sessionKey = reader.ReadElementString("SessionKey");
            reader.ReadEndElement();
        }
        #endregion
    }
}
