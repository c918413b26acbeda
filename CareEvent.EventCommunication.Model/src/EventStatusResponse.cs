/*
 * Carries a reply about one event and converts it to and from an EventStatusResponse element
 * stamped with version 1.1. It holds the request id, event id, action, update time, sequence
 * number and an EventResult. The sequence number and update time travel as root attributes, with
 * -1 and DateTimeOffset.MinValue as their defaults, and are read before the start tag is consumed.
 * The other values are child elements read in any order. No session key is carried and the message
 * is never encrypted.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventStatusResponse : IXmlEventMessage
    {
        #region Constants

        private const double Version = 1.1;

        #endregion Constants

        #region Constructors

        public EventStatusResponse()
        {
            // The field initializer runs first, so a default-constructed response gets a fresh
            // GUID string as its request id; FromXml overwrites it if the XML contains RequestId.
            _requestId = Guid.NewGuid().ToString();
        }

        public EventStatusResponse(string requestId, EventResult result)
        {
            _requestId = requestId;
            // The caller's EventResult replaces the default one, and FromXml then writes the
            // parsed result into that same object.
            _result = result;
        }

        #endregion Constructors

        #region Private Members

        private string _requestId = string.Empty;

        private Guid _eventId = Guid.Empty;
        private EventActions _action = EventActions.Unknown;
        private DateTimeOffset _updateTime = DateTimeOffset.MinValue;
        private readonly EventResult _result = new EventResult();
        /// <summary>
        /// -1 marks an unset sequence number; ToXml and FromXml use the same -1 default for the
        /// SeqId attribute.
        /// </summary>
        private long _sequenceId = -1;

        #endregion Private Members

        #region Public Properties

        #region Public Property EventId

        public Guid EventId
        {
            get { return _eventId; }
            set { _eventId = value; }
        }

        #endregion Public Property EventId

        #region Public Property Action

        public EventActions Action
        {
            get { return _action; }
            set { _action = value; }
        }

        #endregion Public Property Action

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

        #region Public Property Result

        public EventResult Result
        {
            get{ return _result; }
        }

        #endregion Public Property Result

        #endregion Public Properties

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.EventStatusResponse; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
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
            writer.WriteStartElement("EventStatusResponse");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // These defaults match the ones FromXml passes to the Get helpers, so an unset value
            // reads back as -1 or MinValue.
            EventXmlParseHelper.WriteAttribute(writer, "SeqId", _sequenceId, -1);
            EventXmlParseHelper.WriteAttribute(writer, "UpdateTime", _updateTime, DateTimeOffset.MinValue);

            writer.WriteElementString("RequestId", _requestId);
            // Guid.ToString gives 32 hex digits with hyphens, which new Guid(string) in FromXml
            // parses back.
            writer.WriteElementString("EventId", _eventId.ToString());

            // Action is written as its short value, so action 3 yields <Action>3</Action>.
            writer.WriteElementString("Action", ((short)_action).ToString());

            writer.WriteStartElement("Result");
            writer.WriteAttributeString("ResultCode", ((int)_result.Result).ToString());
            if (!string.IsNullOrEmpty(_result.ResultText))
            {
                writer.WriteAttributeString("Text", _result.ResultText);
            }
            writer.WriteString(_result.ResultSubject);
            writer.WriteEndElement();

            writer.WriteEndElement();
        } // end of ToXml


        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            // The attributes are read before ReadStartElement, which would move the reader off the
            // start tag and its attributes.
            _sequenceId = EventXmlParseHelper.GetLongAttribute(reader, "SeqId", -1);
            _updateTime = EventXmlParseHelper.GetDateAttribute(reader, "UpdateTime", DateTimeOffset.MinValue);

            reader.ReadStartElement("EventStatusResponse");

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "EventId":
                        // new Guid throws when the text is not a GUID, which ends the read.
                        _eventId = new Guid(reader.ReadElementContentAsString());
                        break;
                    case "Action":
                        _action = (EventActions)short.Parse(reader.ReadElementContentAsString());

                        break;
                    case "Result":
                        {
                            // Read while the reader is on the Result start tag. A missing
                            // ResultCode leaves Result unchanged, and a missing Text becomes an
                            // empty string.
                            var resultCode = reader.GetAttribute("ResultCode");
                            if (!string.IsNullOrEmpty(resultCode))
                            {
                                _result.Result = (EventResults) int.Parse(resultCode);
                            }
                            _result.ResultText = reader.GetAttribute("Text") ?? string.Empty;
                            _result.ResultSubject = reader.ReadElementContentAsString();
                            break;
                        }
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members

    } // end of EventStatusResponse
} // end of CareEvent.EventCommunication.Model
