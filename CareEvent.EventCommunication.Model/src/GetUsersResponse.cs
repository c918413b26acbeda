/*
 * Response message carrying a request id, an EventResult, the echoed request type and a list of
 * users, each with id, display name, connection flag, status, number and institution and zone
 * assignments. ToXml writes these under a versioned root. FromXml walks the root's children by
 * name, and inside Users it reads each User element's children by name as well, rebuilding
 * EventUser objects with their Assignments. Parsed users are appended to the current Users list,
 * while the scalar fields are overwritten.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetUsersResponse : IXmlEventMessage
    {
        /// <summary>
        /// Formatted with the invariant culture as "1.1"; FromXml does not read it back.
        /// </summary>
        private const double Version = 1.1;
        private string _requestId = string.Empty;
        /// <summary>
        /// Stays Unknown when the Request element is absent or empty.
        /// </summary>
        private UsersRequestTypes _type = UsersRequestTypes.Unknown;
        /// <summary>
        /// Replaced only through the setter; FromXml updates the fields of the current instance in
        /// place.
        /// </summary>
        private EventResult _result = new EventResult();
        private EventUserList _users = new EventUserList();

        public EventResult Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public EventUserList Users
        {
            get { return _users; }
            set { _users = value; }
        }

        public UsersRequestTypes RequestType
        {
            get { return _type; }
            set { _type = value; }
        }

        public EventMessages Type
        {
            get { return EventMessages.GetUsersResponse; }
        }

        public string RequestId
        {
            get { return _requestId; }
            set { _requestId = value; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
            // The value is discarded, so the getter returns an empty string whatever was assigned.
            set { }
        }

        public bool IsEncrypted
        {
            get { return true; }
        }

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(("GetUsersResponse"));
            writer.WriteAttributeString(("v"), Version.ToString(("F1"), CultureInfo.InvariantCulture));
            writer.WriteElementString(("RequestId"), _requestId);
            writer.WriteStartElement(("Result"));
            // ResultCode is the enum's integer value, read back with int.Parse.
            writer.WriteAttributeString(("ResultCode"), ((int)_result.Result).ToString());
            // Text is omitted when null or empty, and FromXml maps a missing Text to an empty
            // string, so both cases come back as empty.
            if (!string.IsNullOrEmpty(_result.ResultText))
                writer.WriteAttributeString(("Text"), _result.ResultText);
            // The subject is written as element text after the attributes, since attributes must
            // precede content.
            writer.WriteString(_result.ResultSubject);
            writer.WriteEndElement();
            writer.WriteElementString(("Request"), ((short)_type).ToString());
            writer.WriteStartElement(("Users"));
            {
                foreach (var eventUser in _users)
                {
                    writer.WriteStartElement(("User"));
                    writer.WriteElementString(("UserId"), eventUser.Id.ToString());
                    writer.WriteElementString(("DisplayName"), eventUser.DisplayName);
                    writer.WriteStartElement(("UserStatus"));
                    // Convert.ToUInt16(bool) gives 1 for true and 0 for false, so IsConnected is
                    // "1" or "0"; FromXml converts back through Convert.ToInt16 and
                    // Convert.ToBoolean, where any non-zero number reads as true.
                    writer.WriteAttributeString(("IsConnected"), Convert.ToUInt16(eventUser.IsConnected).ToString());
                    writer.WriteString(((short)eventUser.UserStatus).ToString());
                    writer.WriteEndElement();
                    writer.WriteElementString(("Number"), eventUser.Number);
                    writer.WriteStartElement(("Assignments"));
                    {
                        foreach (var eventInstitution in eventUser.Assignments)
                        {
                            writer.WriteStartElement(("Institution"));
                            writer.WriteAttributeString(("Name"), eventInstitution.Name);
                            {
                                // Only zone names are written, each as the text of a Zone element;
                                // FromXml turns each child's text back into an EventZone.
                                foreach (EventZone zone in eventInstitution.Zones)
                                    writer.WriteElementString(("Zone"), zone.Name);
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement(("GetUsersResponse"));
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case ("RequestId"):
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case ("Result"):
                        // Attributes are read before ReadElementContentAsString moves past the
                        // Result element; an empty or missing ResultCode leaves _result.Result
                        // unchanged.
                        string result = reader.GetAttribute(("ResultCode"));
                        if (!string.IsNullOrEmpty(result))
                            _result.Result = (EventResults)int.Parse(result);
                        _result.ResultText = reader.GetAttribute(("Text")) ?? string.Empty;
                        _result.ResultSubject = reader.ReadElementContentAsString();
                        break;
                    case ("Request"):
                        string request = reader.ReadElementContentAsString();
                        // The reader is already past the element, so continue only re-tests the
                        // loop and _type keeps its earlier value.
                        if (string.IsNullOrEmpty(request))
                            continue;
                        _type = (UsersRequestTypes)short.Parse(request);
                        break;
                    case ("Users"):
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(("Users"));
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Every child of Users must be a User element, because
                                // ReadStartElement checks the name.
                                reader.ReadStartElement(("User"));
                                // Fields missing from the XML keep EventUser's defaults.
                                var user = new EventUser();
                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    switch (reader.Name)
                                    {
                                        case ("UserId"):
                                            user.Id = new Guid(reader.ReadElementContentAsString());
                                            break;
                                        case ("DisplayName"):
                                            user.DisplayName = reader.ReadElementContentAsString();
                                            break;
                                        case ("UserStatus"):
                                            string isConnected = reader.GetAttribute(("IsConnected"));
                                            // The attribute is read before
                                            // ReadElementContentAsString moves past UserStatus; a
                                            // missing IsConnected leaves the flag at its default.
                                            if (!string.IsNullOrEmpty(isConnected))
                                                user.IsConnected = Convert.ToBoolean(Convert.ToInt16(isConnected));
                                            string status = reader.ReadElementContentAsString();
                                            // An empty status skips the parse through continue,
                                            // leaving UserStatus at its default, and the reader is
                                            // already past the element.
                                            if (string.IsNullOrEmpty(status))
                                                continue;
                                            user.UserStatus = (UserStatuses)short.Parse(status);
                                            break;
                                        case ("Number"):
                                            user.Number = reader.ReadElementContentAsString();
                                            break;
                                        case ("Assignments"):
                                            if (!reader.IsEmptyElement)
                                            {
                                                reader.ReadStartElement(("Assignments"));
                                                while (reader.NodeType != XmlNodeType.EndElement)
                                                {
                                                    // The Name attribute is read before
                                                    // ReadStartElement, while the reader is still on the
                                                    // Institution start tag.
                                                    var institution = new EventInstitution(reader.GetAttribute(("Name")) ?? string.Empty);
                                                    if (!reader.IsEmptyElement)
                                                    {
                                                        reader.ReadStartElement(("Institution"));
                                                        while (reader.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            // Each child of Institution becomes a zone named by
                                                            // its text, whatever the element is called, matching
                                                            // ToXml's one Zone element per zone.
                                                            var zone = new EventZone(reader.ReadElementContentAsString());
                                                            institution.Zones.Add(zone);
                                                        }
                                                    }
                                                    user.Assignments.Add(institution);
                                                    // Consumes the Institution end tag or a self-closing
                                                    // Institution.
                                                    reader.Read();
                                                }
                                            }
                                            _users.Add(user);
                                            // Consumes the Assignments end tag or an empty
                                            // Assignments element.
                                            reader.Read();
                                            break;
                                        default:
                                            reader.Skip();
                                            break;
                                    }
                                }
                                // Consumes the User end tag that stopped the inner loop.
                                reader.ReadEndElement();
                            }
                        }
                        // Consumes the Users end tag or an empty Users element.
                        reader.Read();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Consumes the root end tag, leaving the reader after the whole message.
            reader.ReadEndElement();
        }
    }
}
