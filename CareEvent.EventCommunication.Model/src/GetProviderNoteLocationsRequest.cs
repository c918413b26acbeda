/*
 * Request message holding a request id, a session key and a list of recipient Guids. ToXml writes
 * them under a versioned root, and FromXml reads them back by dispatching on each child's name, so
 * child order is free and unknown elements are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class GetProviderNoteLocationsRequest : IXmlEventMessage
    {
        private const double Version = 1.0;
        /// <summary>
        /// RequestId has no public setter, so it comes only from the constructor or from FromXml.
        /// </summary>
        private string _requestId = string.Empty, _sessionKey = string.Empty;
        /// <summary>
        /// The Recepients setter swaps in a new list, while FromXml appends to whichever list is
        /// current, so ids from an earlier read or assignment are kept.
        /// </summary>
        List<Guid> _recepients = new List<Guid>();

        public GetProviderNoteLocationsRequest()
        {
        }

        public GetProviderNoteLocationsRequest(string requestId)
        {
            _requestId = requestId;
        }

        public EventMessages Type
        {
            get { return EventMessages.GetProviderNoteLocationsRequest; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public List<Guid> Recepients
        {
            get { return _recepients; }
            set { _recepients = value; }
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
            writer.WriteStartElement(("GetProviderNoteLocationsRequest"));
            // Formatted with the invariant culture so 1.0 is always written as "1.0"; FromXml does
            // not read it.
            writer.WriteAttributeString(("v"), Version.ToString(("F1"), CultureInfo.InvariantCulture));
            writer.WriteElementString(("RequestId"), _requestId);
            writer.WriteElementString(("SessionKey"), _sessionKey);
            writer.WriteStartElement(("RecipientIds"));
            {
                foreach (var guid in _recepients)
                {
                    // Guid.ToString() gives the hyphenated 32-digit form, which new Guid(string)
                    // in FromXml parses back.
                    writer.WriteElementString(("RecipientId"), guid.ToString());
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement(("GetProviderNoteLocationsRequest"));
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
                    case ("RecipientIds"):
                        // An empty RecipientIds has no children, and the Read below then steps
                        // past it; for a non-empty one that Read consumes the end tag after the
                        // loop.
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(("RecipientIds"));
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // A child not named RecipientId is skipped and still adds
                                // Guid.Empty, so the list gets one entry per child element;
                                // malformed RecipientId text makes new Guid throw.
                                var guid = Guid.Empty;
                                if ((reader.Name == ("RecipientId")))
                                {
                                    guid = new Guid(reader.ReadElementContentAsString());
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                _recepients.Add(guid);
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
