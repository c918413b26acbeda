/*
 * Writes and reads a single PatientEventsRequest element whose attributes carry a request id,
 * session key, patient id and event filter flags. The element has no children. ToXml writes each
 * value as an attribute. FromXml reads the same attributes back, passing empty strings and 0 as
 * the defaults.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
	public class PatientEventsRequest : IXmlEventMessage
	{
		public EventMessages Type => EventMessages.PatientEventsRequest;
		public bool IsEncrypted => true;
		public string RequestId { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;
		public string PatientId { get; set; } = string.Empty;
		public EventFilters EventFilters { get; set; }

		private const double Version = 1.0;

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("PatientEventsRequest");
			// Formatting with "F1" and the invariant culture gives "1.0", never a locale form such
			// as "1,0". FromXml does not read this value.
			writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("RequestId", RequestId);
			writer.WriteAttributeString("SessionKey", SessionKey);
			writer.WriteAttributeString("PatientId", PatientId);
			// The flags travel as their integer value, so the sender and receiver must share the
			// same EventFilters numbering.
			EventXmlParseHelper.WriteAttribute(writer, "EventFilters", (int) EventFilters, 0);
			writer.WriteEndElement();
		}

		public void FromXml(XmlReader reader)
		{
			reader.MoveToContent();
			RequestId = EventXmlParseHelper.GetStringAttribute(reader, "RequestId", "");
			SessionKey = EventXmlParseHelper.GetStringAttribute(reader, "SessionKey", "");
			PatientId = EventXmlParseHelper.GetStringAttribute(reader, "PatientId", "");
			// Casting an int to an enum does no range check, so an unrecognized number such as 64
			// is kept as it is rather than rejected.
			EventFilters = (EventFilters) EventXmlParseHelper.GetIntAttribute(reader, "EventFilters", 0);
		}
	}
}
