/*
 * Carries a status change for one or more events and converts it to and from an EventStatusUpdate
 * element stamped with version 1.1. Along with the event ids it holds an action, domain, user
 * name, device display name, update time and sequence number. EventId and EventIds are two views
 * of one list, and each id becomes its own EventId element. SeqId and UpdateTime are root
 * attributes with -1 and DateTimeOffset.MinValue as their defaults, read before the start tag is
 * consumed. Unlike the other messages in this document, it reports IsEncrypted as true.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    [Serializable]
    public class EventStatusUpdate : IXmlEventMessage
    {
        #region Constants

        private const double Version = 1.1;

        #endregion Constants

        #region Constructors

        public EventStatusUpdate()
        {

        }
        public EventStatusUpdate(string requestId)
        {
            _requestId = requestId;
        }

        #endregion Constructors

        #region Private Members

        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;

        /// <summary>
        /// Holds every event id of the update. The list may be empty, in which case no EventId
        /// element is written.
        /// </summary>
        private List<Guid> _eventIds = new List<Guid>();
        private EventActions _action = EventActions.Unknown;
        private string _domain = string.Empty;
        private string _username = string.Empty;
        private string _deviceDisplayName = string.Empty;
        private DateTimeOffset _updateTime = DateTimeOffset.MinValue;
        /// <summary>
        /// -1 marks an unset sequence number and is the default used both when writing and when
        /// reading.
        /// </summary>
        private long _sequenceId = -1;

        #endregion Private Members

        #region Public Members

        #region Public Property EventId

        public Guid EventId
        {
            get
            {
                // With no ids the single-id view returns Guid.Empty; otherwise it returns the
                // first id, so ids [A, B] give A.
                if (_eventIds.Count == 0)
                {
                    return Guid.Empty;
                }
                return _eventIds[0];
            }

            set
            {
                // Replaces the whole list with a one-element list. Any ids set before are dropped,
                // and a list reference taken earlier from EventIds no longer tracks this message.
                _eventIds = new List<Guid>{value};
            }
        }

        public List<Guid> EventIds
        {
            get
            {
                return _eventIds;
            }

            set
            {
                // The assigned list is used as is, so later changes made through the caller's
                // reference show up in ToXml.
                _eventIds = value;
            }
        }

        #endregion Public Property EventId

        #region Public Property Action

        public EventActions Action
        {
            get { return _action; }
            set { _action = value; }
        }

        #endregion Public Property Action

        #region Public Property Domain

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        #endregion Public Property Domain

        #region Public Property Username

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        #endregion Public Property Username

        #region Public Property DeviceDisplayName

        public string DeviceDisplayName
        {
            get { return _deviceDisplayName; }
            set { _deviceDisplayName = value; }
        }

        #endregion Public Property DeviceDisplayName

        #region Public Property UpdateTime

        public DateTimeOffset UpdateTime
        {
            get { return _updateTime; }
            set { _updateTime = value; }
        }

        #endregion Public Property UpdateTime

        #region Public Property SequenceId

        public long SequenceId
        {
            get { return _sequenceId; }
            set { _sequenceId = value; }
        }

        #endregion Public Property SequenceId

        #endregion Public Members

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.EventStatusUpdate; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        public bool IsEncrypted
        {
            // The flag is fixed and does not depend on the XML contents.
            get { return true; }
        }

        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("EventStatusUpdate");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            EventXmlParseHelper.WriteAttribute(writer, "SeqId", _sequenceId, -1);
            EventXmlParseHelper.WriteAttribute(writer, "UpdateTime", _updateTime, DateTimeOffset.MinValue);

            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("SessionKey", _sessionKey);
            // Writes one EventId element per id, in list order; an empty list writes none.
            foreach (Guid eventId in _eventIds)
            {
                writer.WriteElementString("EventId", eventId.ToString());
            }
            writer.WriteElementString("Action", ((short)_action).ToString());
            writer.WriteElementString("Domain", _domain);
            writer.WriteElementString("Username", _username);
            writer.WriteElementString("DeviceDisplayName", _deviceDisplayName);

            writer.WriteEndElement();
        } // end of ToXml


        /// <summary>
        /// Virtual, so a derived type's override runs instead when this method is called through
        /// this type.
        /// </summary>
        public virtual void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            // The attributes are read while the reader is on the start tag, before
            // ReadStartElement moves past it.
            _sequenceId = EventXmlParseHelper.GetLongAttribute(reader, "SeqId", -1);
            _updateTime = EventXmlParseHelper.GetDateAttribute(reader, "UpdateTime", DateTimeOffset.MinValue);

            reader.ReadStartElement("EventStatusUpdate");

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
                    case "EventId":
                        {
                            // Each EventId element is appended, so repeated elements rebuild the
                            // full list, and ids held before the call stay ahead of them. A
                            // non-GUID string makes new Guid throw.
                            var eventId = new Guid(reader.ReadElementContentAsString());
                            _eventIds.Add(eventId);
                            break;
                        }
                    case "Action":
                        // Int16.Parse matches the short value that ToXml wrote; non-numeric text
                        // throws.
                        _action = (EventActions)Int16.Parse(reader.ReadElementContentAsString());
                        break;
                    case "Domain":
                        _domain = reader.ReadElementContentAsString();
                        break;
                    case "Username":
                        _username = reader.ReadElementContentAsString();
                        break;
                    case "DeviceDisplayName":
                        _deviceDisplayName = reader.ReadElementContentAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members

    } // end of EventStatusUpdate
} // end of CareEvent.EventCommunication.Model
