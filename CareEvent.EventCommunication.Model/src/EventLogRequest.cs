/*
 * Carries a batch of log entries with a request id and a session key, and converts them to and
 * from a ServiceLogRequest element stamped with version 1.1. ToXml writes each EventLog in Logs as
 * a Log element: time, severity and log type go in attributes, and the log text is the content.
 * FromXml rebuilds EventLog objects from those elements and appends them to Logs. The session key
 * travels in the XML, yet IsEncrypted reports false.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventLogRequest : IXmlEventMessage
    {
        #region Constants

        private const double Version = 1.1;

        #endregion Constants

        #region Public Properties

        /// <summary>
        /// FromXml appends to this list, so entries already present stay ahead of the parsed ones.
        /// </summary>
        public EventLogList Logs { get; set; } = new EventLogList();

        public string RequestId { get; private set; } = string.Empty;

        public string SessionKey { get; set; } = string.Empty;

        #endregion Public Properties

        #region Constructors

        public EventLogRequest()
        {
        }

        public EventLogRequest(string requestId)
        {
            RequestId = requestId;
        }

        #endregion Constructors

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.ServiceLogRequest; }
        }

        public bool IsEncrypted
        {
            get { return false; }
        }

        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("ServiceLogRequest");
            // The fixed version is written as "1.1"; FromXml does not read it back.
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", RequestId);
            writer.WriteElementString("SessionKey", SessionKey);

            writer.WriteStartElement("Logs");
            foreach (var eventLog in Logs)
            {
                writer.WriteStartElement("Log");
                // The pattern writes up to seven fraction digits with trailing zero digits
                // dropped, plus the UTC offset such as +02:00; FromXml parses the same pattern
                // with ParseExact.
                var dateString = eventLog.CreateTime.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                writer.WriteAttributeString("DateTime", dateString);
                // Severity is written as its short value, the same width FromXml parses it with.
                writer.WriteAttributeString("Severity", ((short)eventLog.Severity).ToString());
                // Passes 0 as the default, the same default GetIntAttribute uses when FromXml
                // reads LogType back.
                EventXmlParseHelper.WriteAttribute(writer, "LogType", (int)eventLog.LogType, 0);
                writer.WriteString(eventLog.Log);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            reader.ReadStartElement("ServiceLogRequest");

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        RequestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        SessionKey = reader.ReadElementContentAsString();
                        break;
                    case "Logs":
                        // An empty <Logs/> has no end tag, so the inner loop would run past it;
                        // Skip steps over it instead.
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("Logs");
                            // Each pass reads one Log element's attributes first and then its
                            // content, which moves the reader to the next sibling or to </Logs>.
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                var log = new EventLog();

                                var sTime = reader.GetAttribute("DateTime");
                                // Without a DateTime attribute the log keeps EventLog's default
                                // CreateTime, and a malformed value makes ParseExact throw.
                                if (!string.IsNullOrEmpty(sTime))
                                {
                                    log.CreateTime = DateTime.ParseExact(sTime, "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
                                }

                                short severity;
                                // TryParse leaves Severity at its default when the attribute is
                                // missing or not a whole number, for example Severity="x".
                                if (short.TryParse(reader.GetAttribute("Severity"), NumberStyles.Integer, CultureInfo.InvariantCulture, out severity))
                                {
                                    log.Severity = (EventLogSeverities)severity;
                                }

                                log.LogType = (EventLogTypes)EventXmlParseHelper.GetIntAttribute(reader, "LogType", 0);

                                log.Log = reader.ReadElementContentAsString();

                                Logs.Add(log);
                            }
                            // Consumes the </Logs> end tag that ended the inner loop.
                            reader.Read();
                        }
                        else
                        {
                            reader.Skip();
                        }
                        break;
                    default:
                        reader.Skip();
                        break;
                }

            }
            reader.ReadEndElement();
        } // end of FromXml

        #endregion IXmlConvertible Members
    } //end of EventLogRequest
} //end of CareEvent.EventCommunication.Model
