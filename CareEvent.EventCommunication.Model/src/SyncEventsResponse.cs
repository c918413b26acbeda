/*
 * Carries a list of events in shallow form with a request id and session key, written to and read
 * from an EventSyncList element. ToXml puts the version and both ids on the root and emits each
 * event through WriteShallowEvent. FromXml reads both ids before entering the element. It then
 * adds an EventInfo flagged as incomplete for each Event child and skips any other child. Unlike
 * PatientEventsResponse, it carries the session key and passes true as WriteShallowEvent's last
 * argument.
 */
using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class SyncEventsResponse : IXmlEventMessage
	{
		public EventInfoList Events { get; set; } = new EventInfoList();
		public EventMessages Type { get; } = EventMessages.EventSyncList;
		public string RequestId { get; set; } = string.Empty;
		public string SessionKey { get; set; } = string.Empty;
		public bool IsEncrypted { get; } = true;

		private const double Version = 1.0;

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("EventSyncList");
			writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

			EventXmlParseHelper.WriteAttribute(writer, "RequestId", RequestId);
			EventXmlParseHelper.WriteAttribute(writer, "SessionKey", SessionKey);

			// Push back each msgPatientEvent into a structure for hand-off to the client
			foreach (EventInfo eventInfo in Events)
			{
				EventXmlParseHelper.WriteShallowEvent(writer, eventInfo, true);
			}
			writer.WriteEndElement();
		}

		public void FromXml(XmlReader reader)
		{
			// structure - <EventSync Version=”1.0” RequestId="" SessionKey=””><Event/><Event/>…</EventSync>
			// or <EventSync Version=”1.0” />
            reader.MoveToContent();

            //Avods exception "Reader ready by eventInfo.DoParseXml(reader) Instead of EventXmlParseHelper.ReadShallowEvent(reader)"
	        RequestId = EventXmlParseHelper.GetStringAttribute(reader, "RequestId", "");
	        // Both attributes must be read while the reader is still on the root element, because
	        // ReadStartElement moves past it.
	        SessionKey = EventXmlParseHelper.GetStringAttribute(reader, "SessionKey", "");
			
			// The root must be named EventSyncList, as ToXml writes it, or XmlException is thrown.
			reader.ReadStartElement("EventSyncList");
			if (reader.NodeType != XmlNodeType.None)
			{
				// Each branch advances the reader. Without that, the loop would never see the
				// closing EventSyncList tag.
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (reader.Name == "Event")
					{
						EventInfo scrub = EventXmlParseHelper.ReadShallowEvent(reader);
						// Events read here hold only the shallow fields, so each one is marked as
						// not complete.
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
