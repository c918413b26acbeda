/*
 * Request message naming a user request type and a list of selected user Guids, together with a
 * request id and a session key. ToXml writes them under a versioned root, and FromXml reads them
 * back by dispatching on each child's name, skipping unknown elements and appending parsed ids to
 * the current SelectedUsers list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetUsersRequest : IXmlEventMessage
    {
        private const double Version = 1.0;
        private string _requestId = string.Empty, _sessionKey = string.Empty;
        /// <summary>
        /// Defaults to Unknown and keeps that value when the Request element is absent or empty.
        /// </summary>
        private UsersRequestTypes _type = UsersRequestTypes.Unknown;
        List<Guid> _selectedUsers = new List<Guid>();

        public UsersRequestTypes RequestType
        {
            get { return _type; }
            set { _type = value; }
        }

        public List<Guid> SelectedUsers
        {
            get { return _selectedUsers; }
            set { _selectedUsers = value; }
        }

        public EventMessages Type
        {
            get { return EventMessages.GetUsersRequest; }
        }

        public string RequestId
        {
            get { return _requestId; }
            set { _requestId = value; }
        }

        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        public bool IsEncrypted
        {
            get { return true; }
        }

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(("GetUsersRequest"));
            writer.WriteAttributeString(("v"), Version.ToString(("F1"), CultureInfo.InvariantCulture));
            writer.WriteElementString(("RequestId"), _requestId);
            writer.WriteElementString(("SessionKey"), _sessionKey);
            // The enum is written as its numeric short value, so a member with value 2 becomes
            // "2"; FromXml parses it back with short.Parse and casts.
            writer.WriteElementString(("Request"), ((short)_type).ToString());
            writer.WriteStartElement(("UserIds"));
            {
                foreach (Guid id in _selectedUsers)
                {
                    writer.WriteElementString(("UserId"), id.ToString());
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement(("GetUsersRequest"));
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case ("RequestId"):
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case ("SessionKey"):
                        _sessionKey = reader.ReadElementContentAsString();
                        break;
                    case ("Request"):
                        string request = reader.ReadElementContentAsString();
                        // ReadElementContentAsString has already moved past the element, so
                        // continue only re-tests the loop on the next node and _type keeps its
                        // earlier value; non-numeric text makes short.Parse throw.
                        if (string.IsNullOrEmpty(request))
                            continue;
                        _type = (UsersRequestTypes)short.Parse(request);
                        break;
                    case ("UserIds"):
                        // An empty UserIds is stepped over by the Read below; for a non-empty one
                        // that Read consumes the end tag after the loop.
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(("UserIds"));
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Each child must be a UserId element, since ReadElementString
                                // throws on another name, and its text must be a Guid string or
                                // the constructor throws.
                                Guid id = new Guid(reader.ReadElementString(("UserId")));
                                _selectedUsers.Add(id);
                            }
                        }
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
