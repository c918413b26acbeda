/*
 * Writes and reads the reply to a log upload, a ServiceLogResponse element with a version
 * attribute and a RequestId child. ToXml and FromXml mirror each other, so a reply written by one
 * can be read back by the other. The reply has no session key and is never encrypted.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Reply to an EventLogRequest; it echoes the request id so the sent logs can be matched.
    /// </summary>
    public class EventLogResponse : IXmlEventMessage
    {
        #region Constants

        private const double Version = 1.0;

        #endregion Constants

        #region Constructors

        public EventLogResponse()
        {
        }

        public EventLogResponse(string requestId)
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
            get { return EventMessages.ServiceLogResponse; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
            // The setter ignores its value, so SessionKey always reads empty.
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
            writer.WriteStartElement("ServiceLogResponse");
            // F1 with the invariant culture writes 1.0 as "1.0" in every locale, never as "1,0".
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);
            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            // Throws XmlException if the root element has another name.
            reader.ReadStartElement("ServiceLogResponse");
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name == "RequestId")
                {
                    // ReadElementContentAsString leaves the reader after the element's end tag, so
                    // the loop goes on without its own Read; a repeated RequestId keeps the last
                    // value.
                    _requestId = reader.ReadElementContentAsString();
                }
                else
                {
                    // Skip moves past an unknown element together with its children, so extra
                    // fields do not stop the parse.
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members
    } // end of EventLogResponse
} // end of CareEvent.EventCommunication.Model
