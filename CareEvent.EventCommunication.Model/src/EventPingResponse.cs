/*
 * Carries a ping reply that echoes a request id, and converts it to and from a PingResponse
 * element with a version 1.0 attribute. ToXml writes only RequestId, and FromXml reads it back
 * while skipping any other child. The session key is always empty, values assigned to it are
 * dropped, and the message is never encrypted.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventPingResponse : IXmlEventMessage
    {
        #region Constants

        private const double Version = 1.0;

        #endregion Constants

        #region Constructors

        public EventPingResponse()
        {
        }

        public EventPingResponse(string requestId)
        {
            _requestId = requestId;
        }

        #endregion Constructors

        #region Private Members

        private string _requestId = string.Empty;

        #endregion Private Members

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.PingResponse; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
            // Drops the value; the reply carries no session key.
            set { }
        }

        public bool IsEncrypted
        {
            get { return false; }
        }

        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("PingResponse");
            // Written as "1.0"; FromXml does not read this attribute.
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement("PingResponse");
            // ReadElementContentAsString and Skip each move the reader forward, so the loop stops
            // at </PingResponse>, which ReadEndElement then consumes.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name == "RequestId")
                {
                    _requestId = reader.ReadElementContentAsString();
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members
    } // end of EventPingResponse
} // end of CareEvent.EventCommunication.Model
