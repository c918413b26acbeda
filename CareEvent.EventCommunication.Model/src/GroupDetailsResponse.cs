using System;
using System.Linq;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Communication message from RM Server to Mobile client with the group detals.
    /// </summary>
    [Serializable]
    public class GroupDetailsResponse : IXmlEventMessage
    {
        /// <summary>
        /// Written as the "v" attribute on the root element, with one decimal in invariant culture.
        /// </summary>
        private const double Version = 1.0;
        private EventResults _resultCode;
        private string _requestId = string.Empty;
        private Guid _groupdId = Guid.Empty;
        private EventUserList _users = new EventUserList();


        /// <summary>
        /// Parameterless Constructor.
        /// </summary>
        public GroupDetailsResponse()
        {
        }

        /// <summary>
        /// Constructor with Request id. Needed in Mobile Comm. Service for sending request id.
        /// </summary>
        /// <param name="requestId">Communication request id.</param>
        public GroupDetailsResponse(string requestId)
        {
            _requestId = requestId;
        }

        /// <summary>
        /// Gets or sets the Provider Note Users Response.
        /// </summary>
        public EventUserList Users
        {
            get { return _users; }
            set { _users = value; }
        }

        /// <summary>
        /// Gets or sets the result of the creation of the group Neolook Call.
        /// </summary>
        public EventResults ResultCode
        {
            get { return _resultCode; }
            set { _resultCode = value; }
        }


        /// <summary>
        /// Gets or sets the Id of tha group.
        /// </summary>
        public Guid GroupId
        {
            get { return _groupdId; }
            set { _groupdId = value; }
        }

        /// <summary>
        /// Gets the communication message type.
        /// </summary>
        public EventMessages Type { get { return EventMessages.GroupDetailsResponse; } }


        /// <summary>
        /// Gets tha ID of the client request.
        /// </summary>
        public string RequestId { get { return _requestId; } }

        /// <summary>
        /// Gets session key used for encrypting/decryptin message.
        /// </summary>
        public string SessionKey { get { return string.Empty; } set { } }

        /// <summary>
        /// Gets is message encrypted.
        /// If 'true' Session key will be added to message when sending outside and removed when message is received.
        /// </summary>
        public bool IsEncrypted { get { return true; } }

        /// <summary>
        /// Write class data to XML stream
        /// format version. Should be updated when DB format is changed.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("GroupDetailsResponse");
            EventXmlParseHelper.WriteAttribute(writer, "v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("RequestId", _requestId);
            // All scalar fields are attributes on the root; -1 is passed both when writing and
            // when reading ResultCode.
            EventXmlParseHelper.WriteAttribute(writer, "ResultCode", (int)_resultCode, -1);
            EventXmlParseHelper.WriteAttribute(writer, "GroupId", _groupdId);


            foreach (var user in _users)
            {
                writer.WriteStartElement("User");
                EventXmlParseHelper.WriteUserAttributes(writer, user);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read class data from XML stream.
        /// When reading the class each element will read its own data.
        /// </summary>
        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            // Attributes are read before ReadStartElement, which moves past them.
            _requestId = EventXmlParseHelper.GetStringAttribute(reader, ("RequestId"), "");
            _resultCode = (EventResults)EventXmlParseHelper.GetIntAttribute(reader, "ResultCode", -1);
            _groupdId = EventXmlParseHelper.GetGuidAttribute(reader, ("GroupId"));
            reader.ReadStartElement(("GroupDetailsResponse"));
            // An empty root element leaves nothing to read, so the user loop and ReadEndElement
            // are skipped.
            if (reader.NodeType != XmlNodeType.None)
            {
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name == ("User"))
                    {
                        // ParseEventUser is expected to consume the whole User element, otherwise
                        // this loop would not advance.
                        _users.Add(EventXmlParseHelper.ParseEventUser(reader));
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                reader.ReadEndElement();
            }
        }
    }
}
