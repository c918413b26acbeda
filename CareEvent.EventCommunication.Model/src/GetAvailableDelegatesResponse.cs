/*
 * Returns a list of delegate users under a request id and converts it to and from XML; each user
 * has an Id and a display name. ToXml writes every user as a Delegate element inside a Delegates
 * wrapper. FromXml reads that layout in fixed order and appends each user to the Delegates list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Globalization;

namespace CareEvent.EventCommunication.Model
{
    public class GetAvailableDelegatesResponse : IXmlEventMessage
    {
        const double Version = 1.0D;
        private string _requestId = string.Empty;
        /// <summary>
        /// The list is created once and never replaced. FromXml adds to it without clearing, so
        /// reading into an instance that already holds users keeps them.
        /// </summary>
        private readonly EventUserList _users = new EventUserList();

        public GetAvailableDelegatesResponse()
        { }

        public GetAvailableDelegatesResponse(string requestId)
        {
            _requestId = requestId;
        }

        public EventUserList Delegates => _users;

        #region IXmlEventMessage Members

        public EventMessages Type => EventMessages.GetAvailableDelegatesResponse;

        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Using the XmlSerializer demands to set these. So do nothing in the setter.")]
        public string SessionKey
        {
            get => string.Empty;
            set { }
        }

        public string RequestId => _requestId;

        public bool IsEncrypted => true;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("GetAvailableDelegatesResponse");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", _requestId);

            // The wrapper is written even with no users, in which case the writer emits it as an
            // empty element.
            writer.WriteStartElement("Delegates");
            foreach (EventUser user in _users)
            {
                writer.WriteStartElement("Delegate");
                writer.WriteAttributeString("Id", user.Id.ToString());
                writer.WriteElementString("DisplayName", user.DisplayName);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement("GetAvailableDelegatesResponse");
            _requestId = reader.ReadElementString("RequestId");
            // IsEmptyElement tells a self-closing <Delegates/> apart from one with children. In
            // both cases the reader ends on a node the single Read below steps over: either the
            // empty element itself or the </Delegates> end tag. ReadEndElement then closes the
            // root.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("Delegates");
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    // Each Delegate must carry an Id attribute and have DisplayName as its first
                    // child. new Guid throws when Id is missing or malformed.
                    EventUser user = new EventUser { Id = new Guid(reader.GetAttribute("Id")) };
                    reader.ReadStartElement("Delegate");
                    user.DisplayName = reader.ReadElementString("DisplayName");
                    reader.ReadEndElement();
                    _users.Add(user);
                }
            }
            reader.Read();
            reader.ReadEndElement();
        }
        #endregion
    }
}
