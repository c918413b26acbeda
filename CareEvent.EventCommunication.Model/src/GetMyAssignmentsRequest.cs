/*
 * Asks for the caller's assignments, carrying only a request id and session key, and converts that
 * to and from XML as two child elements. FromXml matches the children by name, so they may come in
 * any order and unknown elements are skipped. An absent child leaves its field at its current
 * value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetMyAssignmentsRequest : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        public GetMyAssignmentsRequest()
        { }

        public GetMyAssignmentsRequest(string requestId)
        {
            _requestId = requestId;
        }
        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.GetMyAssignmentsRequest;

        public string RequestId => _requestId;

        public string SessionKey
        {
            get => _sessionKey;
            set => _sessionKey = value;
        }


        public bool IsEncrypted => false;

        public void ToXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("GetMyAssignmentsRequest");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("SessionKey", _sessionKey);
            writer.WriteEndElement();
        }

        public void FromXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement("GetMyAssignmentsRequest");
            // Each child is consumed whole by ReadElementContentAsString or Skip. The first end
            // tag the loop meets is therefore </GetMyAssignmentsRequest>, which ReadEndElement
            // then consumes.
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
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }
        #endregion
    }
}
