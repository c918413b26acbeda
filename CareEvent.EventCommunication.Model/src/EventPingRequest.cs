/*
 * Carries a ping with a request id and converts it to and from a PingRequest element with a
 * version 1.0 attribute. ToXml writes only RequestId, and FromXml reads RequestId back and skips
 * any other child. SessionKey can be set and read but is never written to XML, and the message is
 * never encrypted.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventPingRequest : IXmlEventMessage
    {
        #region Constants

        private const double Version = 1.0;

        #endregion Constants

        #region Constructors

        public EventPingRequest()
        {
        }

        public EventPingRequest(string requestId)
        {
            _requestId = requestId;
        }

        #endregion Constructors

        #region Private Members

        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        #endregion Private Members

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.PingRequest; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return _sessionKey; }
            // Held only on this instance; ToXml does not write it, so it is lost in serialization.
            set { _sessionKey = value; }
        }

        public bool IsEncrypted
        {
            get { return false; }
        }

        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("PingRequest");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            // Must be read before ReadStartElement moves off the start tag. A self-closing
            // <PingRequest/> has no end tag, so the method returns early and RequestId keeps its
            // value.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("PingRequest");
            if (isEmpty)
            {
                return;
            }
            // Both branches advance the reader, so the loop stops at </PingRequest>.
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
    } // end of EventPingRequest
} // end of CareEvent.EventCommunication.Model
