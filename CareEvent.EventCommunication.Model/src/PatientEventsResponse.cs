/*
 * Carries a result code and a list of events in shallow form, and converts them to and from a
 * PatientEventsResponse element. ToXml writes the version, request id and result code as
 * attributes, then one child per event through WriteShallowEvent. FromXml reads the two
 * attributes, then walks the children: each Event becomes an EventInfo through ReadShallowEvent,
 * and anything else is skipped. Parsed events are appended to Events, so an instance that already
 * holds events keeps them.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
	public class PatientEventsResponse : IXmlEventMessage
	{
		public EventMessages Type { get; } = EventMessages.PatientEventsResponse;
		public bool IsEncrypted { get; } = true;
		public EventInfoList Events { get; set; } = new EventInfoList();
		public EventResults ResultCode { get; set; } = EventResults.Unknown;
		public string RequestId { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;

		private const double Version = 1.0;

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("PatientEventsResponse");
			EventXmlParseHelper.WriteAttribute(writer, "v", Version.ToString("F1", CultureInfo.InvariantCulture));
			EventXmlParseHelper.WriteAttribute(writer, "RequestId", RequestId);
			EventXmlParseHelper.WriteAttribute(writer, "ResultCode", (int) ResultCode, -1);

			// Push back each transmission event into a structure for hand-off to the client
			foreach (EventInfo eventInfo in Events)
			{
				EventXmlParseHelper.WriteShallowEvent(writer, eventInfo, false);
			}
			writer.WriteEndElement();
		}

		public void FromXml(XmlReader reader)
		{
			// structure - <PatientEventsResponse><Event/><Event/>...</PatientEventsResponse>
			// or <PatientsEventResponse/>
			reader.MoveToContent();

			RequestId = EventXmlParseHelper.GetStringAttribute(reader, "RequestId", "");
			// -1 is the default passed for this attribute. The cast keeps any number, whether or
			// not EventResults defines it.
			ResultCode = (EventResults)EventXmlParseHelper.GetIntAttribute(reader, "ResultCode", -1);

			// Throws XmlException when the current element is not named PatientEventsResponse.
			// Afterwards the root's attributes can no longer be reached, which is why they are
			// read first.
			reader.ReadStartElement("PatientEventsResponse");
			// None at this point means the input has ended, so no children and no end tag remain
			// to be read.
			if (reader.NodeType != XmlNodeType.None)
			{
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					// Each branch must move the reader forward, or the loop never reaches the
					// closing tag. Skip moves past an unknown child together with all its content.
					if (reader.Name == "Event")
					{

						EventInfo scrub = EventXmlParseHelper.ReadShallowEvent(reader);
						// Only the shallow fields written by WriteShallowEvent are present, so
						// each event read here is flagged as not complete.
						scrub.IsComplete = false;
						Events.Add(scrub);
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
